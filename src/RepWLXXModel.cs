/*
 * Holds the deserialized reply of the logistics service: a result code, a message and the returned
 * records.
 */
using HcDBUtility;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JobPingTaiWork
{
    public class RepWLXXModel
    {
        public int code { get; set; }
        public List<WLXXModel> data { get; set; }
        public string msg { get; set; }
    }
}
