using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JobPingTaiWork;
using Newtonsoft.Json;
using Xunit;

namespace JobPingTaiWork.Tests
{
    [Collection("stand-ins")]
    public class GetJobTests
    {
        private readonly StandIns standIns;

        public GetJobTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        /// <summary>
        /// Overwrites the tracking file with a JSON map from bill number to record. The test
        /// rewrites the file between fires and expects the next run to see the new contents.
        /// </summary>
        private void Track(Dictionary<string, WLXXModel> records)
        {
            File.WriteAllText(standIns.TrackingData, JsonConvert.SerializeObject(records));
        }

        /// <summary>
        /// Job data for the fetch jobs: the database, the service URL from StandIns, and a timeout
        /// passed as a string.
        /// </summary>
        private Dictionary<string, object> GetData(string connStr)
        {
            return new Dictionary<string, object>
            {
                ["ConnectString"] = connStr, ["ReqUrl"] = standIns.ReqUrl, ["RequestTimeout"] = "30"
            };
        }

        /// <summary>
        /// Flattens each status row to MFNO/MBLNO/STATUSTEXT/time/ShenBaoXiangShu. The time is cut
        /// to minutes and is empty for NULL, because Convert.ToString of DBNull is "". Rows are
        /// ordered by status text so the assertions do not depend on insert order.
        /// </summary>
        private static string[] Statuses(string connStr)
        {
            return DoWork.QuerySql(connStr, "select * from op_seae_edi_status order by STATUSTEXT").Rows.Cast<DataRow>()
                .Select(r => r["MFNO"] + "/" + r["MBLNO"] + "/" + r["STATUSTEXT"] + "/"
                    + (Convert.ToString(r["STATUSTIME"]) == "" ? "" : Convert.ToDateTime(r["STATUSTIME"]).ToString("yyyy-MM-dd HH:mm"))
                    + "/" + r["ShenBaoXiangShu"])
                .ToArray();
        }

        [Fact]
        public async Task JobWLXXGetWritesTheServiceStatusesAndDequeuesTheBill()
        {
            string cs = standIns.NewDatabase();
            // GB1 has a good record, BAD has a record whose time will not parse, and UNKNOWN has
            // no record at all in the tracking file.
            DoWork.ExecSql(cs, "insert into WLXX_MBLNO (MBLNO,MFNO) values ('GB1','GM1'), ('BAD','GMB'), ('UNKNOWN','GMX')");
            var record = new WLXXModel
            {
                PreAllocationResult = "接受申报", YuPeiShiJian = "2026-12-01 08:00:00",
                ArrivalResult = "接受申报_运抵正常", YunDiShiJian = "", ShenBaoXiangShu = "3"
            };
            Track(new Dictionary<string, WLXXModel>
            {
                ["GB1"] = record, ["BAD"] = new WLXXModel { PreAllocationResult = "接受申报", YuPeiShiJian = "not a time" }
            });

            // A status without a time takes none from the one inserted before it.
            await StandIns.Fire<JobWLXXGet>(GetData(cs));
            // The arrival row is written with an empty time and both rows carry the box count 3.
            // Loading and release are absent because their fields are unset.
            Assert.Equal(new[] { "GM1/GB1/接受申报/2026-12-01 08:00/3", "GM1/GB1/运抵正常//3" }, Statuses(cs));
            // GB1 was taken from the head of the queue. BAD and UNKNOWN remain in id order, with
            // an empty ISMAIN part.
            Assert.Equal(new[] { "BAD/GMB/", "UNKNOWN/GMX/" }, SaveJobTests.Queue(cs));

            // A record that fails to save and an unknown bill both leave the queue and write nothing.
            await StandIns.Fire<JobWLXXGet>(GetData(cs));
            await StandIns.Fire<JobWLXXGet>(GetData(cs));
            Assert.Empty(SaveJobTests.Queue(cs));
            Assert.Equal(2, Statuses(cs).Length);

            // The arrival no longer shows and the declaration time changed.
            record.ArrivalResult = "";
            record.YuPeiShiJian = "2026-12-03 10:00:00";
            record.ShenBaoXiangShu = "4";
            Track(new Dictionary<string, WLXXModel> { ["GB1"] = record });
            DoWork.ExecSql(cs, "insert into WLXX_MBLNO (MBLNO,MFNO) values ('GB1','GM1')");
            // After GB1 is queued again, the run leaves only one row for it, with the new time and
            // box count. A run therefore rewrites a bill's statuses rather than adding to them.
            await StandIns.Fire<JobWLXXGet>(GetData(cs));
            Assert.Equal(new[] { "GM1/GB1/接受申报/2026-12-03 10:00/4" }, Statuses(cs));
            Assert.Empty(SaveJobTests.Queue(cs));
        }

        [Fact]
        public async Task JobWLXXGetD6WritesTheLastStatusOfAHouseOrMasterBill()
        {
            string cs = standIns.NewDatabase();
            DoWork.ExecSql(cs, "insert into t_op_seae_edi (编号,主提单号,分提单号,EDI类型,申报状态) values "
                + "('DM1','DB1','','CN',''), ('DM2','DB2','','CN','')");
            // DB1 is queued with ISMAIN 0 and DB2 with ISMAIN 1. Each is tied to its t_op_seae_edi
            // row through MFNO, which equals 编号.
            DoWork.ExecSql(cs, "insert into WLXX_MBLNO (MBLNO,MFNO,ISMAIN) values ('DB1','DM1',0), ('DB2','DM2',1)");
            Track(new Dictionary<string, WLXXModel>
            {
                ["DB1"] = new WLXXModel { PreAllocationResult = "接受申报", YuPeiShiJian = "2026-12-05 07:45:00" },
                ["DB2"] = new WLXXModel { PreAllocationResult = "退单", YuPeiShiJian = "2026-12-05 07:45:00" }
            });

            await StandIns.Fire<JobWLXXGet_D6>(GetData(cs));
            await StandIns.Fire<JobWLXXGet_D6>(GetData(cs));

            DataTable rows = DoWork.QuerySql(cs, "select 编号, 申报状态, 状态日期 from t_op_seae_edi order by 编号");
            // DB1's accepted declaration is copied into 申报状态 and its time into 状态日期.
            Assert.Equal("接受申报", rows.Rows[0]["申报状态"]);
            Assert.Equal(new DateTime(2026, 12, 5, 7, 45, 0), Convert.ToDateTime(rows.Rows[0]["状态日期"]));
            // DB2's refused declaration (退单) leaves 申报状态 blank, which matches getlaststatus_str_D6
            // returning "" for anything not accepted.
            Assert.Equal("", rows.Rows[1]["申报状态"]);
            // Two fires for two queued bills empty the queue.
            Assert.Empty(SaveJobTests.Queue(cs));
        }

        [Fact]
        public void EdiStatusDalWritesOnlyTheRowOfItsBillAndStatus()
        {
            string cs = standIns.NewDatabase();
            DoWork.ExecSql(cs, "insert into op_seae_edi_status (GID,MFNO,MBLNO,STATUSTEXT,STATUSTIME,ShenBaoXiangShu) values "
                + "('g1','OTHER','OB','接受申报','2026-12-01 08:00:00','1')");
            // GetDataList takes its condition as SQL text. When no row matches, it returns an
            // empty list rather than null.
            Assert.Empty(EdiStatusDAL.GetDataList(cs, " MFNO='M1' "));

            var model = new edistatusMb();
            model.SetValue("mfno", "M1");
            model.SetValue("mblno", "B1");
            model.SetValue("statustext", "接受申报");
            model.SetValue("statustime", "2026-12-02 08:00:00");
            // Fields are set with lower-case names, and ModelObjectBillHead looks them up without
            // regard to case, so they still map to the upper-case columns.
            Assert.True(EdiStatusDAL.Insert(model));

            edistatusMb stored = EdiStatusDAL.GetDataList(cs, " MFNO='M1' ").Single();
            // ShenBaoXiangShu was never set on insert, yet it reads back as "" rather than null.
            Assert.Equal("", stored.GetValue("ShenBaoXiangShu"));
            stored.SetValue("statustime", "2026-12-03 08:00:00");
            Assert.True(EdiStatusDAL.Update(stored));
            var other = new edistatusMb();
            other.SetValue("mfno", "OTHER");
            other.SetValue("statustext", "接受申报");
            // Delete reports whether it removed a row. The other model matches the OTHER row by
            // MFNO and status text without any MBLNO. The original model, once its status text
            // changes, matches nothing and Delete returns false.
            Assert.True(EdiStatusDAL.Delete(other));
            model.SetValue("statustext", "运抵正常");
            Assert.False(EdiStatusDAL.Delete(model));

            DataRow row = DoWork.QuerySql(cs, "select * from op_seae_edi_status").Rows.Cast<DataRow>().Single();
            Assert.Equal("M1", row["MFNO"]);
            // The row left is M1's, and it has the time written by Update. This shows that Update
            // found the row GetDataList had loaded.
            Assert.Equal(new DateTime(2026, 12, 3, 8, 0, 0), Convert.ToDateTime(row["STATUSTIME"]));
        }

        [Fact]
        public void DelMinMblno1RemovesOnlyTheHeadOfItsOwnQueue()
        {
            string cs = standIns.NewDatabase();
            DoWork.ExecSql(cs, "insert into wlxx_mblno_1 (MBLNO,MFNO) values ('Q1','M1'), ('Q2','M2')");
            DoWork.ExecSql(cs, "insert into WLXX_MBLNO (MBLNO,MFNO) values ('Q1','M1')");

            // Only the first row of wlxx_mblno_1 goes. WLXX_MBLNO is untouched even though it
            // holds the same bill.
            JobWLXXGet.DelMinMblno_1(cs);

            Assert.Equal("Q2", DoWork.QuerySql(cs, "select MBLNO from wlxx_mblno_1").Rows.Cast<DataRow>().Single()["MBLNO"]);
            Assert.Equal(new[] { "Q1/M1/" }, SaveJobTests.Queue(cs));
        }
    }
}
