/*
 * Exercises the jobs that fill the WLXX_MBLNO queue from the bill tables. Each test seeds
 * op_seae_edi or t_op_seae_edi with dates relative to today. It then fires JobWLXXSave or
 * JobWLXXSave_D6 with a day window and a TimeType that chooses the date column, and checks the
 * queue in id order. The expected queues show which bills are picked: those inside the window that
 * are not deleted, have no house number, are not already queued and have no accepted status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using JobPingTaiWork;
using Xunit;

namespace JobPingTaiWork.Tests
{
    [Collection("stand-ins")]
    public class SaveJobTests
    {
        private readonly StandIns standIns;

        public SaveJobTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        internal static string Day(int offset)
        {
            // Builds a quoted SQL literal for 09:00 on today plus the given number of days. For
            // example, Day(-2) is 09:00 two days ago and Day(0) is 09:00 today.
            return "'" + DateTime.Now.Date.AddDays(offset).AddHours(9).ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        internal static string[] Queue(string connStr)
        {
            // Gives each queued row as MBLNO/MFNO/ISMAIN in insert order by id; a NULL ISMAIN
            // leaves the last part empty.
            return DoWork.QuerySql(connStr, "select MBLNO, MFNO, ISMAIN from wlxx_mblno order by id").Rows
                .Cast<DataRow>().Select(r => r["MBLNO"] + "/" + r["MFNO"] + "/" + r["ISMAIN"]).ToArray();
        }

        /// <summary>
        /// Sets a seven-day window ending today (StartDays 7, EndDays 0) and adds the single-day
        /// hours. Every value is a string.
        /// </summary>
        private static Dictionary<string, object> SaveData(string connStr, string timeType, string startSingle, string endSingle)
        {
            return new Dictionary<string, object>
            {
                ["ConnectString"] = connStr, ["StartDays"] = "7", ["EndDays"] = "0", ["TimeType"] = timeType,
                ["StartTime_single"] = startSingle, ["EndTime_single"] = endSingle
            };
        }

        [Fact]
        public async Task JobWLXXSaveQueuesUnacceptedBillsOfTheWindowOnce()
        {
            string cs = standIns.NewDatabase();
            // B1 and B2 qualify, so B2's NULL HBLNO and NULL ISdelete count as unset. B3 is ten
            // days old, outside the window. B4 is deleted, B5 already has 接受申报, B6 is already
            // queued and B7 has a house number.
            DoWork.ExecSql(cs, "insert into op_seae_edi (MFNO,MBLNO,HBLNO,INPUTDATE,ISdelete) values "
                + "('M1','B1',''," + Day(-2) + ",0), ('M2','B2',NULL," + Day(0) + ",NULL), ('M3','B3',''," + Day(-10) + ",0), "
                + "('M4','B4',''," + Day(-1) + ",1), ('M5','B5',''," + Day(-1) + ",0), ('M6','B6',''," + Day(-1) + ",0), "
                + "('M7','B7','H7'," + Day(-1) + ",0)");
            DoWork.ExecSql(cs, "insert into op_seae_edi_status (GID,MFNO,MBLNO,STATUSTEXT) values ('g5','M5','B5','接受申报')");
            DoWork.ExecSql(cs, "insert into WLXX_MBLNO (MBLNO,MFNO) values ('B6','M6')");

            await StandIns.Fire<JobWLXXSave>(SaveData(cs, "录入日期", "0", "0"));

            // B6 keeps its place and is not queued a second time, and the new bills follow it.
            Assert.Equal(new[] { "B6/M6/", "B1/M1/", "B2/M2/" }, Queue(cs));
        }

        [Fact]
        public async Task TimeTypePicksTheDateColumnAndTheSingleDayHoursNarrowTheWindowToToday()
        {
            string cs = standIns.NewDatabase();
            DoWork.ExecSql(cs, "insert into op_seae_edi (MFNO,MBLNO,HBLNO,INPUTDATE,SENDTIME,ETD) values "
                + "('S1','SB1',''," + Day(-30) + "," + Day(-1) + ",NULL), ('S2','SB2',''," + Day(-1) + ",NULL,NULL), "
                + "('S3','SB3',''," + Day(-30) + "," + Day(0) + ",NULL)");

            // With hours 0 to 24 the window shrinks to today. SB3, sent today, is picked; SB1,
            // sent yesterday, is not; SB2 has no SENDTIME. Since all INPUTDATEs are older or
            // unrelated, 发送日期 must select SENDTIME.
            await StandIns.Fire<JobWLXXSave>(SaveData(cs, "发送日期", "0", "24"));
            Assert.Equal(new[] { "SB3/S3/" }, Queue(cs));

            // With both hours 0 the seven-day window applies again. SB1 is added and SB3 is not
            // queued a second time.
            await StandIns.Fire<JobWLXXSave>(SaveData(cs, "发送日期", "0", "0"));
            Assert.Equal(new[] { "SB3/S3/", "SB1/S1/" }, Queue(cs));
        }

        [Fact]
        public async Task ARunWhoseSqlFailsLeavesTheQueueAsItWas()
        {
            string cs = standIns.NewDatabase();
            DoWork.ExecSql(cs, "insert into op_seae_edi (MFNO,MBLNO,HBLNO,INPUTDATE) values "
                + "('F1','FB1',''," + Day(-2) + "), ('F2','FB2',''," + Day(-1) + ")");
            // The unique index on MFNO makes FB2's insert fail, because OLD already holds F2.
            DoWork.ExecSql(cs, "create unique index ux_queue_mfno on WLXX_MBLNO (MFNO)");
            DoWork.ExecSql(cs, "insert into WLXX_MBLNO (MBLNO,MFNO) values ('OLD','F2')");

            // FB1 goes in first, then FB2 breaks the unique MFNO: the whole batch rolls back.
            await StandIns.Fire<JobWLXXSave>(SaveData(cs, "录入日期", "0", "0"));
            Assert.Equal(new[] { "OLD/F2/" }, Queue(cs));

            // An unknown TimeType leaves the query without a date column.
            DoWork.ExecSql(cs, "delete from WLXX_MBLNO");
            await StandIns.Fire<JobWLXXSave>(SaveData(cs, "到港日期", "0", "0"));
            // The job's SQL fails, and Fire still returns because the listener is told of failed
            // runs too. No bill is queued.
            Assert.Empty(Queue(cs));
        }

        [Fact]
        public async Task JobWLXXSaveD6QueuesCnMasterBillsWithoutAStatus()
        {
            string cs = standIns.NewDatabase();
            // D1 and D6 qualify. D2 has a house number, D3 is not CN, D4 already has a status, D5
            // is outside the window and D7 was entered 30 days ago. A NULL or "" 申报状态 both count
            // as no status, and a NULL or "" 分提单号 both count as no house number.
            DoWork.ExecSql(cs, "insert into t_op_seae_edi (编号,主提单号,分提单号,EDI类型,录入日期,开船日期,申报状态) values "
                + "('D1','DB1','','CN'," + Day(-1) + ",NULL,NULL), ('D2','DB2','H2','CN'," + Day(-1) + ",NULL,NULL), "
                + "('D3','DB3','','US'," + Day(-1) + ",NULL,NULL), ('D4','DB4','','CN'," + Day(-1) + ",NULL,'接受申报'), "
                + "('D5','DB5','','CN'," + Day(-10) + ",NULL,''), ('D6','DB6',NULL,'CN'," + Day(0) + ",NULL,''), "
                + "('D7','DB7','','CN'," + Day(-30) + "," + Day(-1) + ",NULL)");
            var data = new Dictionary<string, object>
            {
                ["ConnectString"] = cs, ["StartDays"] = "7", ["EndDays"] = "0", ["TimeType"] = "录入日期"
            };

            await StandIns.Fire<JobWLXXSave_D6>(data);
            // Bills from the D6 job are queued with ISMAIN 1.
            Assert.Equal(new[] { "DB6/D6/1", "DB1/D1/1" }, Queue(cs));

            // 开船日期 moves the window onto the sailing date. D7, which sailed yesterday, joins the
            // queue, and D1 and D6 stay queued once.
            data["TimeType"] = "开船日期";
            await StandIns.Fire<JobWLXXSave_D6>(data);
            Assert.Equal(new[] { "DB6/D6/1", "DB1/D1/1", "DB7/D7/1" }, Queue(cs));
        }
    }
}
