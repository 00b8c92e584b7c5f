/*
 * Describes the op_seae_edi_status table to the ModelObjectBillHead base: its table name, a GID
 * key marked IgnoreValidator and MFNO as the bill number field. It also supplies the base query
 * without a WHERE clause, which EdiStatusDAL.GetDataList extends.
 */
using HcUtility.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JobPingTaiWork
{
    [JsonObjectAttribute]
    public class edistatusMb : ModelObjectBillHead
    {
        public override Dictionary<string, ModelDBOprationType> GetPKey()
        {
            return new Dictionary<string, ModelDBOprationType>() { { "GID", ModelDBOprationType.IgnoreValidator } };
        }

        public static string getSQL()
        {
            return " select * from op_seae_edi_status";
        }

        public Dictionary<String, String> SaveDic = new Dictionary<String, String>();

        public edistatusMb()
        {
            TableName = "op_seae_edi_status";
        }

        public override string GetBillNoFieldName()
        {
            return "MFNO";
        }

        public override string GetTimeMarkFieldName()
        {
            return "";
        }


    }
}
