/*
 * Reads and changes devices through the cloud API, mostly by merging server JSON into the
 * JSONDevice objects the caller passes in. GetSiteDevices is the shared list reader: it links each
 * returned device back to its site. GetDeviceInfo and IsDeviceInUseBySite both reuse it, finding a
 * device by device_uid and copying the match onto the caller's object. Readers that return lists
 * give null, not an empty list, when the reply is not a 200 with data. Status and data reads
 * mutate the passed device, so callers see updates through the same reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using FendaTia.JSONElements;
using Newtonsoft.Json;

namespace FendaTia.BelbedexHttp
{
    /// <summary>
    /// Static wrappers over the shared BelbedexHttpClient.Client for device endpoints; every call
    /// awaits one HTTP round trip and none of them catches exceptions from the transport.
    /// </summary>
    public class BelbedexCloudDevice
        {
            //DeviceInformation Area

            //#### HTTPS GET ####
            //DeviceInformationStatus
            public static async Task<JSONServerResponse> GetDeviceStatus(JSONDevice device)
            {
                JSONServerResponse jsonServerResponse = null;
                jsonServerResponse = await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_device_status/" + device.device_uid));

                // PopulateObject overwrites only the properties present in the reply, so fields
                // the server omits keep their current values on the device.
                if (System.Net.HttpStatusCode.OK == jsonServerResponse.getResponseCode() && jsonServerResponse.hasData())
                {
                    JsonConvert.PopulateObject(jsonServerResponse.getDataAsString(), device);
                }
                return jsonServerResponse;
            }

            //####  HTTPS SET ####
            //SetDeviceStatus
            public static async Task<JSONServerResponse> setDeviceStatus(JSONDevice device, JSONDevice.EDeviceStatus status)
            {
                //SETTING UPDATE
                JSONServerResponse jsonServerResponse = null;

                string strStatus = JSONDevice.getStatusAsString(status);
                // The status travels in the URL as the string form from getStatusAsString, and the
                // POST has no body.
                jsonServerResponse = await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("callmeapi/private/set_device_status/" + device.device_uid + "/" + strStatus, null));

                //force server response information
                if ((System.Net.HttpStatusCode.OK == jsonServerResponse.getResponseCode()) && (jsonServerResponse.GetResultCode() == 0))
                {
                    // The local object changes only when both the HTTP code is 200 and the
                    // server's result code is 0; otherwise device_status keeps its old value.
                    device.device_status = strStatus;
                }
                return jsonServerResponse;
            }

            //DeviceInformation Area
            //HTTPS GET ####
            //GetMyDevices
            public static async Task<List<JSONDevice>> GetMyDevices()
            {
                List<JSONDevice> devices = null;
                JSONServerResponse jsonServerResponse = await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_my_devices"));

                if (System.Net.HttpStatusCode.OK == jsonServerResponse.getResponseCode() && jsonServerResponse.hasData())
                {
                    devices = jsonServerResponse.getDataAs<List<JSONDevice>>();
                }
                // Null here means the call failed or returned no data, which callers must tell
                // apart from an empty list.
                return devices;
            }

            //GetSiteDevices
            public static async Task<List<JSONDevice>> GetSiteDevices(JSONSite site)
            {
                List<JSONDevice> devices = null;
                JSONServerResponse jsonServerResponse = await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_site_devices/" + site.site_id));

                if (System.Net.HttpStatusCode.OK == jsonServerResponse.getResponseCode() && jsonServerResponse.hasData())
                {
                    devices = jsonServerResponse.getDataAs<List<JSONDevice>>();
                    if (devices != null)
                    {
                        foreach (var d in devices)
                        {
                            // Each device gets a back-reference to the site it was fetched for;
                            // GetDeviceInfo later relies on parentSite to find the device again.
                            d.parentSite = site;
                        }
                    }
                }
                return devices;
            }

            /// <summary>
            /// Refreshes a device by re-listing its parentSite, which must be set, typically by an
            /// earlier GetSiteDevices call. No request is made for the device alone.
            /// </summary>
            public static async Task<JSONServerResponse> GetDeviceInfo(JSONDevice device)
            {
                JSONServerResponse jsonServerResponse = null;
                bool bFound = false;
                List <JSONDevice> devices = await GetSiteDevices(device.parentSite);

                if (devices != null)
                {
                    foreach (JSONDevice Device in devices)
                    {
                        // The loop does not stop at the first match, so if the list held the same
                        // device_uid twice, the last match would be the one copied.
                        if (Device.device_uid == device.device_uid)
                        {
                            device.copyFrom(Device);
                            bFound = true;
                        }
                    }
                    if (bFound)
                    {
                        // These responses are built locally, carrying only a result code and no
                        // HTTP reply: Success on a match, DeviceAlreadyAssigned when the site list
                        // lacks the uid, UnknownDevice when the list could not be fetched.
                        jsonServerResponse = new JSONServerResponse();
                        jsonServerResponse.setResultCode(EResultCodes.Success);
                    }
                    else
                    {
                        jsonServerResponse = new JSONServerResponse();
                        jsonServerResponse.setResultCode(EResultCodes.DeviceAlreadyAssigned);
                    }
                }
                else
                {
                    jsonServerResponse = new JSONServerResponse();
                    jsonServerResponse.setResultCode(EResultCodes.UnknownDevice);
                }
                return jsonServerResponse;
            }

            /// <summary>
            /// Returns true when the site's device list holds the uid. As a side effect, a match
            /// also copies the server's data onto the passed device.
            /// </summary>
            public static async Task<bool> IsDeviceInUseBySite(JSONDevice device, JSONSite site)
            {
                bool bFound = false;
                List<JSONDevice> devices = await GetSiteDevices(site);



                if (devices != null)
                {
                    foreach (JSONDevice Device in devices)
                    {
                        if (Device.device_uid == device.device_uid)
                        {
                            device.copyFrom(Device);
                            bFound = true;
                        }
                    }
                }
                return bFound;
            }

            public static async Task<JSONServerResponse> GetDeviceData(JSONDevice device)
            {
                JSONServerResponse jsonServerResponse = null;
                jsonServerResponse = await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_device_data/" + device.device_uid));

                if (System.Net.HttpStatusCode.OK == jsonServerResponse.getResponseCode() && jsonServerResponse.hasData())
                {
                    var data = jsonServerResponse.getDataAsString();
                    if (device.channels != null) {
                        //keep channel topology:
                        var channelDict = device.channels.ToDictionary(c => c.channel_number, c => c);
                        // Clearing first matters because PopulateObject adds deserialized items to
                        // an existing list by default; without it, old and new channels would both
                        // remain.
                        device.channels.Clear();
                        JsonConvert.PopulateObject(data, device);
                        foreach (var channel in device.channels)
                        {
                            JSONChannel olderChannel = null;
                            // Example: old channels 1 and 2 with topologies A and B, reply with
                            // channels 2 and 3. Channel 2 gets B back, while channel 3 keeps
                            // whatever the JSON gave it.
                            if (channelDict.TryGetValue(channel.channel_number, out olderChannel))
                            {
                                channel.topology = olderChannel.topology;
                            }
                        }
                    } else
                    {
                        JsonConvert.PopulateObject(data, device);
                    }

                }
                return jsonServerResponse;
            }

            //#### HTTPS PUT ####
            //SetDeviceInfo START
            public static async Task<JSONServerResponse> addNewDevice(JSONSite site, JSONDevice newDevice)
            {

                JSONServerResponse jsonServerResponse = null;
                Console.WriteLine("callmeapi/private/add_new_device/" + site.site_id + "/" +  newDevice.device_uid);
                var postContent = new StringContent("", Encoding.UTF8, "application/json");
                postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                // The URL uses the site argument that is logged above.
                jsonServerResponse = await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.PutAsync("callmeapi/private/add_new_device/" + site.site_id + "/" + newDevice.device_uid, null));
                // Only the presence of data is checked, not the status, before the reply is merged
                // into newDevice.
                if (jsonServerResponse.hasData())
                {
                    JsonConvert.PopulateObject(jsonServerResponse.getDataAsString(), newDevice);
                }
                return jsonServerResponse;
            }


            public static async Task<JSONServerResponse> SetDeviceInfo(JSONDevice device)
            {
                // The caller's object is changed in place, so after this call device_description
                // is "" rather than null.
                if (device.device_description == null)
                {
                    device.device_description = "";
                }
                var postContent = new StringContent(JSONDevice.DeviceInfoSetResolver.serializeObject(device), Encoding.UTF8, "application/json");
                postContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                return await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.PostAsync("callmeapi/private/set_device_info/" + device.device_uid + "/", postContent));
            }
            //DeviceInformation STOP

            //REMOVE DEVICE FROM RELATION
            //#### HTTPS DElETE ####
            public static async Task<JSONServerResponse> DeleteDevice(JSONDevice device)
            {
                // Removes the device by device_uid on the remove_my_relation path; the reply is
                // returned unchecked.
                return await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.DeleteAsync("callmeapi/private/remove_my_relation/" + device.device_uid));
            }

            public static async Task<string> GetNorviDorUIDOnBelbedexCloud(string siteID)
            {
                // The string "ERROR" is returned unless a 200 reply with data lists exactly one
                // device. In that case the result is that device's installation_name, not its uid.
                string norvidorUID = "ERROR";



                List<JSONDevice> devices = null;
                JSONServerResponse jsonServerResponse = await JSONServerResponse.readResponse(await BelbedexHttpClient.Client.GetAsync("callmeapi/private/get_site_devices/" + siteID));
                if (System.Net.HttpStatusCode.OK == jsonServerResponse.getResponseCode() && jsonServerResponse.hasData())
                {
                    devices = jsonServerResponse.getDataAs<List<JSONDevice>>();

                    if (devices.Count == 1)
                    {
                        norvidorUID = devices[0].installation_name;
                    }
                }

                return norvidorUID;
            }

        }
    }
