/*
 * Reads t_op_seae_edi rows as edistatusMb_D6 models and writes a bill's latest status and time, as
 * worked out by WLXXModel, back to that table. GetDataList stores the connection string in the
 * static connStr that Update uses, so it must be called first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace JobPingTaiWork
{
    public class EdiStatusDAL_D6
    {
        public static string connStr
        {
            set;
            get;
        }

        public static List<edistatusMb_D6> GetDataList(string connstr, string condition)
        {
            connStr = connstr;
            string sql = edistatusMb_D6.getSQL();

            if (!string.IsNullOrWhiteSpace(condition))
            {
                sql += " where " + condition;
            }
            List<edistatusMb_D6> resultlist = new List<edistatusMb_D6>();

            DataTable dt = DoWork.QuerySql(connStr, sql);

            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    edistatusMb_D6 model = new edistatusMb_D6();
                    model.SetExtendValue(dt, dr);
                    resultlist.Add(model);
                }
            }
            return resultlist;
        }

        public static Boolean Update(WLXXModel edistatus,string MFNO,string ISMAIN)
        {
            // The status and time come from getlaststatus_D6 for the given ISMAIN. When no status
            // qualifies, both the status and the date parameters are empty strings.
            string sql = " update t_op_seae_edi set 申报状态=@status,状态日期=@statustime where 编号=@mfno ";
            if (DoWork.ExecSql(connStr, sql,
                new SqlParameter("@status", edistatus.getlaststatus_str_D6(ISMAIN) ?? ""),
                new SqlParameter("@statustime", edistatus.getlaststatus_time(ISMAIN) ?? ""),
                new SqlParameter("@mfno", MFNO ?? "")) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
