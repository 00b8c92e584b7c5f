/*
 * Checks how WLXXModel turns a tracking record into statuses. getstatusList always gives the same
 * four statuses in a fixed order, and needinsert says whether each one was reached. The D6 methods
 * give the accepted declaration and its time, or "" otherwise.
 */
using System.Linq;
using JobPingTaiWork;
using Xunit;

namespace JobPingTaiWork.Tests
{
    public class WLXXModelTests
    {
        private static WLXXModel AllReached()
        {
            return new WLXXModel
            {
                PreAllocationResult = "接受申报", YuPeiShiJian = "2026-12-01 08:00:00",
                ArrivalResult = "接受申报_运抵正常", YunDiShiJian = "2026-12-02 09:00:00",
                ZhuangZaiJieGuo = "接受申报_同意装载", ZhuangZaiShiJian = "2026-12-03 10:00:00",
                FangXingZhuangTai = "已放行", FangXingShiJian = "2026-12-04 11:00:00",
                ShenBaoXiangShu = "2"
            };
        }

        [Fact]
        public void StatusListNamesFourStatusesInOrderAndMarksTheReachedOnes()
        {
            var list = AllReached().getstatusList();

            Assert.Equal(new[] { "接受申报", "运抵正常", "装载放行", "报关单放行" }, list.Select(s => s.status));
            Assert.All(list, s => Assert.True(s.needinsert()));
            Assert.Equal("2026-12-02 09:00:00", list[1].timestr);

            // A refused declaration and an abnormal arrival reach nothing. With no times set,
            // timestr is "" rather than null.
            var none = new WLXXModel { PreAllocationResult = "退单", ArrivalResult = "运抵异常" }.getstatusList();
            Assert.Equal(new[] { "接受申报", "运抵正常", "装载放行", "报关单放行" }, none.Select(s => s.status));
            Assert.All(none, s => Assert.False(s.needinsert()));
            Assert.Equal("", none[0].timestr);
        }

        [Fact]
        public void EachReleaseNeedsItsOwnTime()
        {
            var model = AllReached();
            // A single space counts as no time. Loading therefore is not reached, while acceptance
            // and customs release still are.
            model.ZhuangZaiShiJian = " ";

            var list = model.getstatusList();

            Assert.False(list[2].needinsert());
            Assert.True(list[3].needinsert());
            Assert.True(list[0].needinsert());

            model = AllReached();
            model.FangXingShiJian = "";
            list = model.getstatusList();
            // Without the release time, loading still counts and only release drops out. Each of
            // the two releases checks only its own time.
            Assert.True(list[2].needinsert());
            Assert.False(list[3].needinsert());
        }

        [Fact]
        public void LastStatusD6IsTheAcceptedDeclarationForMasterAndHouseBills()
        {
            var model = AllReached();

            Assert.Equal("接受申报", model.getlaststatus_str_D6("1"));
            // "1" and "0" give the same status; the argument is passed as a string, not a number.
            Assert.Equal("接受申报", model.getlaststatus_str_D6("0"));
            Assert.Equal("2026-12-01 08:00:00", model.getlaststatus_time("0"));
        }

        [Fact]
        public void LastStatusD6IsBlankWhenNotAcceptedOrWithoutATime()
        {
            var refused = new WLXXModel { PreAllocationResult = "退单", YuPeiShiJian = "2026-12-01 08:00:00" };
            var untimed = new WLXXModel { PreAllocationResult = "接受申报", YuPeiShiJian = "" };

            Assert.Equal("", refused.getlaststatus_str_D6("1"));
            Assert.Equal("", refused.getlaststatus_time("1"));
            // Acceptance alone is not enough: without a time, both methods return "".
            Assert.Equal("", untimed.getlaststatus_str_D6("1"));
            Assert.Equal("", untimed.getlaststatus_time("1"));
        }
    }
}
