/*
 * Reads and writes rows of op_seae_edi_status for edistatusMb models through DoWork. GetDataList
 * stores the connection string in the static connstr, and Insert, Update and Delete read it from
 * there. GetDataList must therefore run first in the process, and a later call with another
 * connection string redirects all writes. Writes send their values as parameters and report true
 * when at least one row changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace JobPingTaiWork
{
    public class EdiStatusDAL
    {
        /// <summary>
        /// Shared by every caller in the process and set only by GetDataList.
        /// </summary>
        public static string connstr
        {
            set;
            get;
        }

        public static List<edistatusMb> GetDataList(string connStr, string condition)
        {
            connstr = connStr;
            string sql = edistatusMb.getSQL();

            // condition is raw SQL appended after WHERE; a blank or whitespace condition means no
            // filter.
            if (!string.IsNullOrWhiteSpace(condition))
            {
                sql += " where " + condition;
            }
            List<edistatusMb> resultlist = new List<edistatusMb>();

            DataTable dt = DoWork.QuerySql(connStr, sql);

            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    edistatusMb model = new edistatusMb();
                    model.SetExtendValue(dt, dr);
                    resultlist.Add(model);
                }
            }
            return resultlist;
        }

        public static Boolean Insert(edistatusMb edistatus)
        {
            edistatus.SetValue("gid", Guid.NewGuid().ToString());
            // Without a column list, the values must follow the table's column order: new id,
            // mfno, mblno, status text, status time, server time from getdate(), then declared box
            // count.
            string sql = " insert into op_seae_edi_status values(newid(),@mfno,@mblno,@statustext,@statustime,getdate(),@shenbaoxiangshu) ";
            if (DoWork.ExecSql(connstr, sql,
                new SqlParameter("@mfno", ToParamText(edistatus.GetValue("mfno"))),
                new SqlParameter("@mblno", ToParamText(edistatus.GetValue("mblno"))),
                new SqlParameter("@statustext", ToParamText(edistatus.GetValue("statustext"))),
                new SqlParameter("@statustime", ToParamText(edistatus.GetValue("statustime"))),
                new SqlParameter("@shenbaoxiangshu", ToParamText(edistatus.GetValue("ShenBaoXiangShu")))) > 0)
            {
                return true;
            }
            return false;
        }

        public static Boolean Update(edistatusMb edistatus)
        {
            // Rows are matched on mfno plus statustext. Every matching row gets the new time and
            // box count, and zero matches returns false.
            string sql = " update op_seae_edi_status set statustime=@statustime,ShenBaoXiangShu=@shenbaoxiangshu where mfno=@mfno and statustext=@statustext ";
            if (DoWork.ExecSql(connstr, sql,
                new SqlParameter("@statustime", ToParamText(edistatus.GetValue("statustime"))),
                new SqlParameter("@shenbaoxiangshu", ToParamText(edistatus.GetValue("ShenBaoXiangShu"))),
                new SqlParameter("@mfno", ToParamText(edistatus.GetValue("mfno"))),
                new SqlParameter("@statustext", ToParamText(edistatus.GetValue("statustext")))) > 0)
            {
                return true;
            }
            return false;
        }

        public static Boolean Delete(edistatusMb edistatus)
        {
            // Removes every row with that mfno and status text.
            string sql = " delete from op_seae_edi_status where mfno=@mfno and statustext=@statustext ";
            if (DoWork.ExecSql(connstr, sql,
                new SqlParameter("@mfno", ToParamText(edistatus.GetValue("mfno"))),
                new SqlParameter("@statustext", ToParamText(edistatus.GetValue("statustext")))) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string, so no parameter is bound with a null
        /// value, which SqlClient would treat as not supplied.
        /// </summary>
        private static string ToParamText(object value)
        {
            return Convert.ToString(value);
        }
    }
}
