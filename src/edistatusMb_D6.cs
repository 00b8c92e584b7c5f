/*
 * Reuses edistatusMb for the t_op_seae_edi table, keyed by GID and numbered by 编号, the column
 * EdiStatusDAL_D6.Update filters on.
 */
using HcUtility.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JobPingTaiWork
{
    public class edistatusMb_D6 : edistatusMb
    {
        public override Dictionary<string, ModelDBOprationType> GetPKey()
        {
            return new Dictionary<string, ModelDBOprationType>() { { "GID", ModelDBOprationType.IgnoreValidator } };
        }

        /// <summary>
        /// Static methods cannot be overridden, so new hides the base query, and callers get this
        /// one only by naming edistatusMb_D6.
        /// </summary>
        public static new string getSQL()
        {
            return " select * from t_op_seae_edi ";
        }

        public Dictionary<String, String> SaveDic = new Dictionary<String, String>();

        public edistatusMb_D6()
        {
            // The base constructor has already set op_seae_edi_status, and this assignment
            // replaces it.
            TableName = "t_op_seae_edi";
        }

        public override string GetBillNoFieldName()
        {
            return "编号";
        }

        public override string GetTimeMarkFieldName()
        {
            return "";
        }


    }
}
