/*
 * Plain data shapes with public properties and no behaviour. Exp_Data and DATE are nullable, so an
 * absent date can be held as null.
 */
using System;
using System.Collections.Generic;

namespace FendaTia.JSONElements
{
    public class JSONGPDROrigin
    {
        public string origin { get; set; }
    }

    public class JSONGPDR_Stm
    {
        public string App_Name { get; set; }
        public int STM_ID { get; set; }
        public int Mandatory { get; set; }
        public int Valid { get; set; }
        public DateTime? Exp_Data { get; set; }
    }

    public class JSONGPDR_Status
    {
        public string USERNAME { get; set; }
        public string STM_ID { get; set; }
        public string App_Name { get; set; }
        public DateTime? DATE { get; set; }
    }

    /// <summary>
    /// Groups an origin string with a list of StmApplied entries.
    /// </summary>
    public class JSONGPDR_Update
    {
        public string origin { get; set; }
        public List<StmApplied> stm_list { get; set; }
    }

}
