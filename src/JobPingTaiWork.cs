/*
 * Quartz jobs that fill and drain a queue table, wlxx_mblno, of bill numbers that are checked
 * against a remote logistics service. JobWLXXSave and JobWLXXSave_D6 select recent source records
 * that pass their status filters within a date window. They insert those numbers into the queue in
 * one transaction, skipping numbers already queued. JobWLXXGet and JobWLXXGet_D6 each take the row
 * with the smallest id, post its number to the configured URL, write the returned status back and
 * delete that row, so a run advances the queue by at most one. Every job rereads its settings from
 * the JobDataMap on each run and logs failures instead of rethrowing them.
 */
using HcDBUtility;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Quartz;

namespace JobPingTaiWork
{
    #region 物流信息
    /// <summary>
    /// 跟据数据库定时创建物流信息报文
    /// </summary>
    public class JobWLXXSave : IJob
    {
        /// <summary>
        /// These are copied from the JobDataMap at the start of each Execute, so every run uses the
        /// values configured at that moment.
        /// </summary>
        private string connStr { get; set; }    //连接字符串
        private string TimeType { get; set; }   //时间类型
        private int StartDays { get; set; }     //起始天数
        private int EndDays { get; set; }       //终止天数
        /// <summary>
        /// Hours of the day forming the half-open range [StartTime_single, EndTime_single), during
        /// which the date window shrinks to today only.
        /// </summary>
        private int StartTime_single { get; set; }//起始时间---单天
        private int EndTime_single { get; set; }//终止时间---单天
        private ILog log = LogManager.GetLogger(typeof(JobWLXXSave));
        /// <summary>
        /// 执行方法
        /// </summary>
        /// <param name="context"></param>
        public async Task Execute(Quartz.IJobExecutionContext context)
        {
            // Execute is async but awaits nothing, so it runs to completion on the calling thread
            // and returns an already finished task.
            log.Debug("Execute开始");
            try
            {
                // A non-numeric day or hour value makes Convert.ToInt32 throw, and the run ends in
                // the outer catch with nothing queued.
                connStr = context.JobDetail.JobDataMap.GetString("ConnectString");
                StartDays = Convert.ToInt32(context.JobDetail.JobDataMap.GetString("StartDays"));
                EndDays = Convert.ToInt32(context.JobDetail.JobDataMap.GetString("EndDays"));
                TimeType = context.JobDetail.JobDataMap.GetString("TimeType");
                StartTime_single = Convert.ToInt32(context.JobDetail.JobDataMap.GetString("StartTime_single"));
                EndTime_single = Convert.ToInt32(context.JobDetail.JobDataMap.GetString("EndTime_single"));
                log.Debug(string.Format("起始天数：{0}", StartDays));
                log.Debug(string.Format("终止天数：{0}", EndDays));
                log.Debug("时间类型：" + TimeType);


                #region 第一部分：操作sql sever 生产库,获取SeaE提单
                /**
                 * 查询数据生成中间sql表
                * */
                int hour = System.DateTime.Now.Hour;            //现在小时
                // The WHERE clause added below keeps only rows with an empty HBLNO, so this CASE
                // always returns MBLNO as the queued number.
                string mSql =
                   " Select case when isnull(HBLNO,'')<>'' then HBLNO else MBLNO end MBLNO,MFNO from op_seae_edi ";
                string dateColumn = "";
                // TimeType picks the date column used for filtering and ordering. If it matches
                // none of the three values, dateColumn stays empty, the SQL is malformed, and the
                // query throws into the outer catch.
                if (TimeType == "录入日期")
                {
                    dateColumn = " INPUTDATE ";
                }
                if (TimeType == "发送日期")
                {
                    dateColumn = " SENDTIME ";
                }
                if (TimeType == "开船日期")
                {
                    dateColumn = " ETD ";
                }

                // The dates are midnight strings and the end bound is exclusive. EndDate lies
                // EndDays-1 days back, so the day EndDays ago is still included. With StartDays=3
                // and EndDays=0 the window runs from three days ago through today; with EndDays=1
                // it stops at the end of yesterday.
                string StartDate = System.DateTime.Now.AddDays(-StartDays).ToString("yyyy-MM-dd");
                string EndDate = System.DateTime.Now.AddDays(-EndDays + 1).ToString("yyyy-MM-dd");
                // Inside the hour range the window is replaced by today only. With 8 and 18, a run
                // at 10 covers just today, while runs at 18 or later use StartDays and EndDays. If
                // StartTime_single is not below EndTime_single, the range is empty and this never
                // applies.
                if (StartTime_single <= hour && hour < EndTime_single)
                {
                    StartDate = System.DateTime.Now.AddDays(0).ToString("yyyy-MM-dd");
                    EndDate = System.DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
                }

                // dateColumn fills both {0} and {2}, and both dates come from the code above.
                mSql += string.Format(" where isnull(HBLNO,'')='' and {0}>='{1}' and {2}<'{3}' ", dateColumn, StartDate, dateColumn, EndDate);
                // Skips records that already have a '接受申报' status row, records whose
                // dbo.getblno(mfno) value is already in wlxx_mblno, and records flagged as
                // deleted.
                mSql += " and not exists (select 1 from op_seae_edi_status where mfno=op_seae_edi.mfno and statustext= '接受申报' ) and dbo.getblno(mfno) not in(select mblno from wlxx_mblno) and isnull(ISdelete,0)=0 order by " + dateColumn;
                List<Local_Mblnomb> MBLNOList = DoWork.GetMBLNOList(connStr, mSql);
                // An empty result returns before the write connection is opened, so the queue is
                // left untouched.
                if (MBLNOList.Count == 0)
                {
                    log.Debug("没有要发送的数据！");
                    return;
                }
                #endregion

                #region 第二部分：插入业务数据到SQL Server数据库中
                // Each INSERT first checks WLXX_MBLNO for the same MBLNO, so numbers already
                // queued are skipped. Two selected records with the same number also give only one
                // row, because the second INSERT runs in the same transaction and sees the first.
                List<string> SaveSqlList = Local_Mblnomb.getSaveSql(MBLNOList);
                using (SqlConnection dcon = new SqlConnection(this.connStr))
                {
                    dcon.Open();
                    // If any INSERT throws, Commit is never reached and disposing the uncommitted
                    // transaction rolls it back, so a run queues either its whole batch or
                    // nothing.
                    using (SqlTransaction sqlTransaction = dcon.BeginTransaction())
                    {
                        foreach (string mSaveSql in SaveSqlList)
                        {
                            if (!string.IsNullOrWhiteSpace(mSaveSql))
                            {
                                new SqlCommand(mSaveSql, dcon, sqlTransaction).ExecuteNonQuery();
                            }
                        }
                        sqlTransaction.Commit();
                    }

                    dcon.Close();
                }
                #endregion
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="mblno"></param> 
        private void DoSendMessage(string mblno)
        {

        }


    }
    public class blnopack
    {
        public blnopack()
        {
        }
    }
    /// <summary>
    /// 分提单
    /// </summary>
    public class Local_Mblnomb
    {
        /// <summary>
        /// 提单号
        /// </summary>
        public string MBLNO
        {
            get { return _MBLNO; }
            set { _MBLNO = value; }
        }

        /// <summary>
        /// MFNO
        /// </summary>
        public string MFNO
        {
            get { return _MFNO; }
            set { _MFNO = value; }
        }

        /// <summary>
        /// 主提单还是分提单
        /// 表WLXX_MBLNO的ISMAIN，主提单=1，分提单=0
        /// </summary>
        public string ISMAIN
        {
            get { return _ISMAIN; }
            set { _ISMAIN = value; }
        }
        /// <summary>
        /// ID
        /// </summary>
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example,
        /// AB'C becomes AB''C. A null stays null, and string concatenation then turns it into the
        /// empty literal ''.
        /// </summary>
        internal static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Builds one INSERT ... SELECT per entry, guarded by NOT EXISTS on MBLNO, so these inserts
        /// never add a bill number that is already in WLXX_MBLNO. ISMAIN is not written.
        /// </summary>
        public static List<string> getSaveSql(List<Local_Mblnomb> MBLNOList)
        {
            List<string> saveSqlList = new List<string>();
            foreach (Local_Mblnomb mblno in MBLNOList)
            {
                string strValue = " insert into WLXX_MBLNO (MBLNO,MFNO) select '" + SqlEscape(mblno.MBLNO) + "','" + SqlEscape(mblno.MFNO) + "' where not exists(select 1 from WLXX_MBLNO where MBLNO = '" + SqlEscape(mblno.MBLNO) + "') ";
                saveSqlList.Add(strValue);
            }
            return saveSqlList;
        }
        /// <summary>
        /// Works like getSaveSql but also writes ISMAIN, which is concatenated unquoted and
        /// unescaped. It must therefore hold numeric text, such as the 0 or 1 that the D6 query
        /// produces.
        /// </summary>
        public static List<string> getSaveSql_D6(List<Local_Mblnomb> MBLNOList)
        {
            List<string> saveSqlList = new List<string>();
            foreach (Local_Mblnomb mblno in MBLNOList)
            {
                string strValue = " insert into WLXX_MBLNO (MBLNO,MFNO,ISMAIN) select '" + SqlEscape(mblno.MBLNO) + "','" + SqlEscape(mblno.MFNO) + "'," + mblno.ISMAIN + " where not exists(select 1 from WLXX_MBLNO where MBLNO = '" + SqlEscape(mblno.MBLNO) + "') ";
                saveSqlList.Add(strValue);
            }
            return saveSqlList;
        }

        /// <summary>
        /// Every field starts as an empty string, so an entry built with the constructor has empty
        /// MFNO, ISMAIN and id until they are set.
        /// </summary>
        private string _MBLNO = string.Empty;       //MBLNO号
        private string _MFNO = string.Empty;        //MFNO
        private string _ISMAIN = string.Empty;        //ISMAIN
        private string _id = string.Empty;
        public Local_Mblnomb(string str)
        {
            MBLNO = str;
        }
    }

    public class JobWLXXGet : IJob
    {

        private string connStr { get; set; }    //连接字符串
        private string reqUrl { get; set; }//请求url
        private int reqTimeout { get; set; }   //请求超时时间
        private ILog log = LogManager.GetLogger(typeof(JobWLXXGet));
        public async Task Execute(Quartz.IJobExecutionContext context)
        {
            try
            {
                connStr = context.JobDetail.JobDataMap.GetString("ConnectString");
                reqUrl = context.JobDetail.JobDataMap.GetString("ReqUrl");
                reqTimeout = Convert.ToInt32(context.JobDetail.JobDataMap.GetString("RequestTimeout"));
                log.Debug("请求URL：" + reqUrl);
                log.Debug(string.Format("请求超时：{0}", reqTimeout));


                // EdiStatusDAL.Update, Insert and Delete below receive no connection string, so
                // this static field is set before they are called. Being static, it is shared with
                // every other user of EdiStatusDAL in the process.
                EdiStatusDAL.connstr = this.connStr;

                // The queue head is the row with the smallest id. Only this one row is handled per
                // run, so draining N queued numbers takes at least N runs.
                string mSql = "select * from wlxx_mblno where id = (select min(id) from wlxx_mblno)";
                List<Local_Mblnomb> MBLNOList = DoWork.GetMBLNOList(connStr, mSql);
                if (MBLNOList.Count == 0)
                {
                    log.Debug("没有要查询的数据！");
                    return;
                }

                JObject post = new JObject();
                string mblno = MBLNOList[0].MBLNO;
                string mfno = MBLNOList[0].MFNO;
                post.Add("user_key", "YOUR_USER_KEY");
                post.Add("user_secret", "YOUR_USER_SECRET");
                post.Add("customer_id", "YOUR_CUSTOMER_ID");
                post.Add("customer_name", "示例公司定时读取物流信息");
                post.Add("web_code", "HLW_CD");
                // Only bno changes between runs; every other field is a fixed value or an empty
                // string.
                post.Add("bno", new JValue(mblno));
                post.Add("vessel_name", "");
                post.Add("voyage_no", "");
                post.Add("wharf_name", "");
                post.Add("req_type", "0");
                post.Add("web_user", "");
                post.Add("web_psw", "");
                post.Add("wltype", "WLXX");
                string returnjson = "";
                try
                {
                    // The clone lets user_secret be dropped from the logged copy while the posted
                    // body still contains it.
                    JObject logPost = (JObject)post.DeepClone();
                    logPost.Remove("user_secret");
                    log.Debug(string.Format("请求数据：{0}", logPost));
                    // RequestTimeout is configured in seconds and converted here to the
                    // milliseconds DoPost expects; for example, 30 becomes 30000.
                    returnjson = WebRequestHelper.DoPost(reqUrl, post.ToString(Newtonsoft.Json.Formatting.None), reqTimeout * 1000);
                    log.Debug("返回数据：" + returnjson);

                    try
                    {
                        RepWLXXModel rep = JsonConvert.DeserializeObject<RepWLXXModel>(returnjson);
                        // Only code 200 writes statuses. rep.data[0] throws if data is null or
                        // empty. That error lands in the saveerror1 catch, which removes the
                        // entry so the later ones are not held up; JobWLXXSave queues it again.
                        if (rep.code == 200)
                        {
                            WLXXModel data = rep.data[0];

                            edistatusMb model;
                            List<edistatusMb> model_list = EdiStatusDAL.GetDataList(connStr, " MFNO='" + Local_Mblnomb.SqlEscape(mfno) + "' ");
                            List<WLXXModel.cdstatus> statusList = data.getstatusList();
                            // When the reply carries no statuses, nothing is written and
                            // DelMinMblno is not called, so the same queue entry is requested
                            // again on the next run.
                            if (statusList.Count > 0)
                            {
                                foreach (WLXXModel.cdstatus s in statusList)
                                {
                                    bool isexists = false;
                                    if (model_list.Count > 0)
                                    {
                                        foreach (edistatusMb m in model_list)
                                        {
                                            // A returned status matches stored rows by statustext.
                                            // A match that still needs writing gets the new time
                                            // and box count, and a match that no longer needs
                                            // writing is deleted. Several stored rows with the
                                            // same text are each handled.
                                            if (m.GetValue("statustext") == s.status)
                                            {
                                                if (s.needinsert())
                                                {
                                                    model = m;
                                                    model.SetValue("statustime", s.timestr);
                                                    model.SetValue("ShenBaoXiangShu", data.ShenBaoXiangShu);
                                                    model.DbOperationType = DbOperationType.Update;
                                                    isexists = true;
                                                    EdiStatusDAL.Update(model);
                                                }
                                                else
                                                {
                                                    model = m;
                                                    EdiStatusDAL.Delete(model);
                                                }
                                            }
                                        }
                                    }
                                    // Inserts only when no stored row was updated for this status.
                                    // A status whose stored row was just deleted is not added
                                    // back, since needinsert() is false for it. statustime stays
                                    // unset when the returned time is blank.
                                    if (!isexists && s.needinsert())
                                    {
                                        model = new edistatusMb();
                                        model.SetValue("mfno", mfno);
                                        if (!string.IsNullOrWhiteSpace(s.timestr))
                                            model.SetValue("statustime", s.timestr);
                                        model.SetValue("statustext", s.status);
                                        model.SetValue("ShenBaoXiangShu", data.ShenBaoXiangShu);
                                        model.DbOperationType = DbOperationType.Insert;
                                        model.SetValue("mblno", mblno);
                                        EdiStatusDAL.Insert(model);
                                    }
                                }

                                // The entry is dequeued only after all of its statuses have been
                                // written.
                                DelMinMblno(connStr);
                            }
                        }
                        else if (rep.msg.Contains("单号信息不存在"))
                        {
                            log.Debug(string.Format("【{0}】code={1}:", mblno, rep.code) + rep.msg);
                            DelMinMblno(connStr);
                        }
                        else
                        {
                            log.Debug(string.Format("【{0}】code={1}:", mblno, rep.code) + rep.msg);
                            DelMinMblno(connStr);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while parsing the reply or writing statuses also dequeue the
                        // entry, so one bad reply cannot block the rest of the queue.
                        log.Error("saveerror1: " + ex.Message);
                        DelMinMblno(connStr);
                    }
                }
                catch (Exception e1)
                {
                    log.Debug("saveerror2: " + e1.Message);
                }

            }
            catch (Exception ex)
            {
                log.Debug("catch：" + ex.Message);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
            }
        }
        /// <summary>
        /// Deletes whatever row has the smallest id when it runs. That is the entry read at the
        /// start of Execute, as long as no row with a smaller id appeared in between.
        /// </summary>
        public static void DelMinMblno(string connStr)
        {
            string mSql = " delete from wlxx_mblno where id =(select min(id) from wlxx_mblno ) ";
            DoWork.ExecSql(connStr, mSql);
        }
        public static void DelMinMblno_1(string connStr)
        {
            string mSql = " delete from wlxx_mblno_1 where id =(select min(id) from wlxx_mblno_1 ) ";
            DoWork.ExecSql(connStr, mSql);
        }
    }

    #endregion

    #region D6物流
    /// <summary>
    /// Works like JobWLXXSave, but reads t_op_seae_edi, stores ISMAIN with each queued number, and
    /// has no hour range that narrows the window to today.
    /// </summary>
    public class JobWLXXSave_D6 : IJob
    {
        private string connStr { get; set; }    //连接字符串
        private string TimeType { get; set; }   //时间类型
        private int StartDays { get; set; }     //起始天数
        private int EndDays { get; set; }       //终止天数
        private ILog log = LogManager.GetLogger(typeof(JobWLXXSave_D6));
        /// <summary>
        /// 执行方法
        /// </summary>
        /// <param name="context"></param>
        public async Task Execute(Quartz.IJobExecutionContext context)
        {
            log.Debug("Execute开始");
            try
            {
                connStr = context.JobDetail.JobDataMap.GetString("ConnectString");
                StartDays = Convert.ToInt32(context.JobDetail.JobDataMap.GetString("StartDays"));
                EndDays = Convert.ToInt32(context.JobDetail.JobDataMap.GetString("EndDays"));
                TimeType = context.JobDetail.JobDataMap.GetString("TimeType");
                log.Debug(string.Format("起始天数：{0}", StartDays));
                log.Debug(string.Format("终止天数：{0}", EndDays));
                log.Debug("时间类型：" + TimeType);


                #region 第一部分：操作sql sever 生产库,获取SeaE提单
                // Starts at the entry-date column, so a TimeType that matches neither value still
                // gives a valid query filtered on 录入日期.
                string dateColumn = "录入日期";
                if (TimeType == "录入日期")
                {
                    dateColumn = " 录入日期 ";
                }
                if (TimeType == "开船日期")
                {
                    dateColumn = " 开船日期 ";
                }

                // Uses the same window rule as JobWLXXSave: StartDays=3 and EndDays=0 cover three
                // days ago through today.
                string StartDate = System.DateTime.Now.AddDays(-StartDays).ToString("yyyy-MM-dd");
                string EndDate = System.DateTime.Now.AddDays(-EndDays + 1).ToString("yyyy-MM-dd");

                // ISMAIN is 0 when 分提单号 is set and 1 otherwise. Since the WHERE clause keeps only
                // rows with an empty 分提单号, every selected row gets its 主提单号 and ISMAIN 1.
                string mSql = " select 编号 MFNO,case when isnull(分提单号,'')<>'' then 分提单号 else 主提单号 end MBLNO,case when isnull(分提单号,'')<>'' then 0 else 1 end ISMAIN from t_op_seae_edi ";
                // Besides the date window, only rows with EDI类型 'CN' and an empty 申报状态 are taken,
                // newest entry date first, whatever the TimeType.
                mSql += string.Format(" where  isnull(分提单号,'')='' and EDI类型='CN' and {0}>='{1}' and {2}<'{3}' and isnull(申报状态,'')='' order by 录入日期 desc", dateColumn, StartDate, dateColumn, EndDate);
                List<Local_Mblnomb> MBLNOList = DoWork.GetMBLNOList_D6(connStr, mSql);
                if (MBLNOList.Count == 0)
                {
                    log.Debug("没有要发送的数据！");
                    return;
                }
                #endregion

                #region 第二部分：插入业务数据到SQL Server数据库中

                // Uses the same all-or-nothing transaction as JobWLXXSave: a failed INSERT rolls
                // back the whole batch when the transaction is disposed.
                List<string> SaveSqlList = Local_Mblnomb.getSaveSql_D6(MBLNOList);
                using (SqlConnection dcon = new SqlConnection(this.connStr))
                {
                    dcon.Open();
                    using (SqlTransaction sqlTransaction = dcon.BeginTransaction())
                    {
                        foreach (string mSaveSql in SaveSqlList)
                        {
                            if (!string.IsNullOrWhiteSpace(mSaveSql))
                            {
                                new SqlCommand(mSaveSql, dcon, sqlTransaction).ExecuteNonQuery();
                            }
                        }
                        sqlTransaction.Commit();
                    }

                    dcon.Close();
                }
                #endregion
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="mblno"></param> 
        private void DoSendMessage(string mblno)
        {

        }


    }
    /// <summary>
    /// Reads from and deletes from the same wlxx_mblno queue as JobWLXXGet. When both jobs are
    /// scheduled, each run takes whatever entry is at the head, whichever job queued it.
    /// </summary>
    public class JobWLXXGet_D6 : IJob
    {

        private string connStr { get; set; }    //连接字符串
        private string reqUrl { get; set; }//请求url
        private int reqTimeout { get; set; }   //请求超时时间
        private ILog log = LogManager.GetLogger(typeof(JobWLXXGet_D6));
        public async Task Execute(Quartz.IJobExecutionContext context)
        {
            try
            {
                connStr = context.JobDetail.JobDataMap.GetString("ConnectString");
                reqUrl = context.JobDetail.JobDataMap.GetString("ReqUrl");
                reqTimeout = Convert.ToInt32(context.JobDetail.JobDataMap.GetString("RequestTimeout"));
                log.Debug("请求URL：" + reqUrl);
                log.Debug(string.Format("请求超时：{0}", reqTimeout));


                EdiStatusDAL.connstr = this.connStr;

                string mSql = "select * from wlxx_mblno where id = (select min(id) from wlxx_mblno)";
                // The D6 reader fills ISMAIN, which is passed on to choose the status text that is
                // compared and written back.
                List<Local_Mblnomb> MBLNOList = DoWork.GetMBLNOList_D6(connStr, mSql);
                if (MBLNOList.Count == 0)
                {
                    log.Debug("没有要查询的数据！");
                    return;
                }

                JObject post = new JObject();
                string mblno = MBLNOList[0].MBLNO;
                string mfno = MBLNOList[0].MFNO;
                string ismain = MBLNOList[0].ISMAIN;
                post.Add("user_key", "YOUR_USER_KEY");
                post.Add("user_secret", "YOUR_USER_SECRET");
                post.Add("customer_id", "YOUR_CUSTOMER_ID");
                post.Add("customer_name", "示例公司定时读取物流信息");
                post.Add("web_code", "HLW_CD");
                post.Add("bno", new JValue(mblno));
                post.Add("vessel_name", "");
                post.Add("voyage_no", "");
                post.Add("wharf_name", "");
                post.Add("req_type", "0");
                post.Add("web_user", "");
                post.Add("web_psw", "");
                post.Add("wltype", "WLXX");
                string returnjson = "";
                try
                {
                    JObject logPost = (JObject)post.DeepClone();
                    logPost.Remove("user_secret");
                    log.Debug(string.Format("请求数据：{0}", logPost));
                    returnjson = WebRequestHelper.DoPost(reqUrl, post.ToString(Newtonsoft.Json.Formatting.None), reqTimeout * 1000);
                    log.Debug("返回数据：" + returnjson);

                    try
                    {
                        RepWLXXModel rep = JsonConvert.DeserializeObject<RepWLXXModel>(returnjson);
                        if (rep.code == 200)
                        {
                            WLXXModel data = rep.data[0];

                            // Finds the source record by 编号, the value that was queued as MFNO.
                            List<edistatusMb_D6> model_list = EdiStatusDAL_D6.GetDataList(connStr, " 编号='" + Local_Mblnomb.SqlEscape(mfno) + "' ");
                            if (model_list.Count > 0)
                            {
                                edistatusMb_D6 item = model_list[0];
                                // Only the first matching record is checked. It is updated only
                                // when its 申报状态 differs from the status derived from the reply, so
                                // unchanged records are not rewritten.
                                if (item.GetValue("申报状态") != data.getlaststatus_str_D6(ismain))
                                {
                                    EdiStatusDAL_D6.Update(data, item.GetValue("编号"), ismain);
                                }
                            }
                            // Unlike JobWLXXGet, a 200 reply always dequeues the entry, even when
                            // no source record matched or nothing changed.
                            DelMinMblno(connStr);
                        }
                        else if (rep.msg.Contains("单号信息不存在"))
                        {
                            log.Debug(string.Format("【{0}】code={1}:", mblno, rep.code) + rep.msg);
                            DelMinMblno(connStr);
                        }
                        else
                        {
                            log.Debug(string.Format("【{0}】code={1}:", mblno, rep.code) + rep.msg);
                            DelMinMblno(connStr);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("saveerror1: " + ex.Message);
                        DelMinMblno(connStr);
                    }
                }
                catch (Exception e1)
                {
                    log.Debug("saveerror2: " + e1.Message);
                }

            }
            catch (Exception ex)
            {
                log.Debug("catch：" + ex.Message);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
            }
        }
        public static void DelMinMblno(string connStr)
        {
            string mSql = " delete from wlxx_mblno where id =(select min(id) from wlxx_mblno ) ";
            DoWork.ExecSql(connStr, mSql);
        }
    }
    #endregion
}
