/*
 * Serializes objects to compact JSON while keeping or dropping properties by their JSON name. The
 * resolver filters the property list it builds for each type. serializeObject wraps the resolver
 * in serializer settings that are created on first use and then reused. Set attributeNames and
 * action before the first serialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaTia.JSONElements
{
    public class JSONContractResolver : DefaultContractResolver
    {
        [JsonIgnore] private JsonSerializerSettings serializerSettings = null;
        public  string[] attributeNames {
            get; set; }
        
        public Action action {
            get; set; }

        public enum Action { Serialize_Only, Exclude}

        /// <summary>
        /// With Serialize_Only, a property survives only if its name is in attributeNames. With
        /// Exclude, a property is dropped if its name is listed. A null attributeNames throws here,
        /// so serializeObject checks it first.
        /// </summary>
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization)
                    .Where(p => action ==Action.Serialize_Only ? attributeNames.Contains(p.PropertyName) : !attributeNames.Contains(p.PropertyName)).ToList();
        }
        public string serializeObject(object obj) {
            string ser = null;
            // With no names set, nothing is serialized and null is returned.
            if (attributeNames != null && attributeNames.Length > 0) {
                if (serializerSettings == null) {
                    serializerSettings = new JsonSerializerSettings();
                    // DefaultContractResolver caches each type's contract on this instance.
                    // Changing attributeNames after a type has been serialized does not alter that
                    // type's output.
                    serializerSettings.ContractResolver = this;
                }
                ser = JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None, serializerSettings);
            }
            return ser;
        }

    }


}
