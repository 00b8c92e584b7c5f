/*
 * Runs raw SQL against SQL Server for the job. GetMBLNOList and GetMBLNOList_D6 pass a complete
 * query text to QuerySql and map its rows into Local_Mblnomb objects. The two ExecSql overloads
 * run statements and report how many rows they affected. Every method takes its connection string
 * per call and builds its own connection, so no state is shared between calls.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using HcUtility.Core;
using HcDBUtility;
using log4net;

namespace JobPingTaiWork
{
    public class DoWork
    {
        /// <summary>
        /// The condition argument is the whole query text, not a filter. The result set must
        /// contain MBLNO and MFNO columns or the row indexer throws, and id receives the MFNO value
        /// as well. No rows gives an empty list.
        /// </summary>
        public static List<Local_Mblnomb> GetMBLNOList(string connStr, string condition)
        {
            List<Local_Mblnomb> resultList = new List<Local_Mblnomb>();
            DataTable dt = QuerySql(connStr, condition);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow Row in dt.Rows)
                {
                    // A DBNull column becomes an empty string through ToString.
                    Local_Mblnomb mblno = new Local_Mblnomb(Row["MBLNO"].ToString());
                    mblno.MFNO = Row["MFNO"].ToString();
                    mblno.id = Row["MFNO"].ToString();
                    resultList.Add(mblno);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Uses the same mapping as GetMBLNOList, but the query must also return ISMAIN, and id is
        /// not assigned here.
        /// </summary>
        public static List<Local_Mblnomb> GetMBLNOList_D6(string connStr, string condition)
        {
            List<Local_Mblnomb> resultList = new List<Local_Mblnomb>();
            DataTable dt = QuerySql(connStr, condition);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow Row in dt.Rows)
                {
                    Local_Mblnomb mblno = new Local_Mblnomb(Row["MBLNO"].ToString());
                    mblno.MFNO = Row["MFNO"].ToString();
                    mblno.ISMAIN = Row["ISMAIN"].ToString();
                    resultList.Add(mblno);
                }
            }
            return resultList;
        }

        /// <summary>
        /// 执行查询SQL语句
        /// </summary>
        /// <param name="connStr"></param>
        /// <param name="condition"></param>
        public static DataTable QuerySql(string connStr,string condition)
        {
            SqlConnection conn = new SqlConnection(connStr);
            SqlDataAdapter adp = new SqlDataAdapter(condition, conn);
            DataTable dt = new DataTable();
            // Fill opens the closed connection itself and closes it again after reading, so no
            // explicit Open is needed.
            adp.Fill(dt);
            return dt;
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="connStr"></param>
        /// <param name="SqlStr"></param>
        public static int ExecSql(string connStr, string SqlStr)
        {
            SqlCommand cmd = new SqlCommand();

            SqlConnection conn = new SqlConnection(connStr);
            // Open runs before the try, so a failed open throws without reaching the finally
            // block.
            conn.Open();
            cmd.CommandText = SqlStr;
            cmd.Connection = conn;
            cmd.CommandType = CommandType.Text;
            try
            {
                // Returns the affected-row count, which the DAL classes compare with zero.
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 执行带参数的SQL语句
        /// </summary>
        /// <param name="connStr"></param>
        /// <param name="SqlStr"></param>
        /// <param name="parameters"></param>
        public static int ExecSql(string connStr, string SqlStr, params SqlParameter[] parameters)
        {
            SqlCommand cmd = new SqlCommand();

            SqlConnection conn = new SqlConnection(connStr);
            conn.Open();
            cmd.CommandText = SqlStr;
            cmd.Connection = conn;
            cmd.CommandType = CommandType.Text;
            // Values travel as SqlParameter objects rather than as text spliced into SqlStr. A
            // call with no extra arguments binds to the overload above instead.
            cmd.Parameters.AddRange(parameters);
            try
            {
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }
    }
}
