/*
 * Holds one bill's customs status fields as text and derives status entries from them. Each
 * stage's result text and time become a cdstatus whose insert flag says whether that stage is
 * reached. getlaststatus_D6 picks the latest flagged entry from getstatusList_D6, and
 * getlaststatus_str_D6 and getlaststatus_time pass its status and formatted time to
 * EdiStatusDAL_D6.Update. Times are parsed from strings, and a blank time stands for the
 * 1900-01-01 sentinel.
 */
using System;
using System.Collections.Generic;


namespace JobPingTaiWork
{
    public class WLXXModel
    {
        /// <summary>
        /// 箱子状态描述
        /// </summary>
        public string HuoWuZhuangTai { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public string JianShu { get; set; }
        /// <summary>
        /// 申报箱数
        /// </summary>
        public string ShenBaoXiangShu { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public string ZhongLiang { get; set; }
        /// <summary>
        /// 预配时间
        /// </summary>
        public string YuPeiShiJian { get; set; }
        /// <summary>
        /// 预配结果
        /// </summary>
        public string PreAllocationResult { get; set; }
        /// <summary>
        /// 运抵时间
        /// </summary>
        public string YunDiShiJian { get; set; }
        /// <summary>
        /// 运抵结果
        /// </summary>
        public string ArrivalResult { get; set; }
        /// <summary>
        /// 放行时间
        /// </summary>
        public string FangXingShiJian { get; set; }
        /// <summary>
        /// 放行状态
        /// </summary>
        public string FangXingZhuangTai { get; set; }
        /// <summary>
        /// 装载时间
        /// </summary>
        public string ZhuangZaiShiJian { get; set; }
        /// <summary>
        /// 装载结果
        /// </summary>
        public string ZhuangZaiJieGuo { get; set; }

        /// <summary>
        ///  获取最终状态
        /// </summary>
        /// <param name="ISMAIN">是否查的拼箱</param>
        /// <returns></returns>
        public string getlaststatus_str_D6(string ISMAIN)
        {
            // Status is the empty string when no entry qualifies, because getlaststatus_D6 starts
            // from an empty status.
            return getlaststatus_D6(ISMAIN).status;
        }

        /// <summary>
        ///  获取最终状态的时间
        /// </summary>
        /// <param name="ISMAIN">是否查的拼箱</param>
        /// <returns></returns>
        public string getlaststatus_time(string ISMAIN)
        {
            cdstatus status = getlaststatus_D6(ISMAIN);
            // The sentinel date means no stage qualified, so an empty string is returned instead
            // of a date.
            if (status.Time.ToString("yyyy-MM-dd") == "1900-01-01")
            {
                return "";
            }
            return status.Time.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 获取现状态
        /// </summary>
        /// <returns></returns>
        public List<cdstatus> getstatusList()
        {
            // Always returns four entries in stage order. Each status is replaced by a fixed label
            // whatever the source text was, and only insert records whether the source matched.
            List<cdstatus> statusList = new List<cdstatus>();           

            cdstatus jieshoushenbao = new cdstatus(PreAllocationResult, YuPeiShiJian);
            cdstatus yunDiZhengChang = new cdstatus(ArrivalResult, YunDiShiJian);
            cdstatus tongYiZhuangZaiFangXing = new cdstatus(ZhuangZaiJieGuo, ZhuangZaiShiJian);
            cdstatus baoGuandanFangXing = new cdstatus(FangXingZhuangTai, FangXingShiJian);

            //标记接受申报
            if (jieshoushenbao.status == "接受申报")
            {
                jieshoushenbao.status = "接受申报";
                jieshoushenbao.insert = true;
            }
            else
            {
                jieshoushenbao.status = "接受申报";
                jieshoushenbao.insert = false;
            }
            statusList.Add(jieshoushenbao);
            //标记运抵正常
            if (yunDiZhengChang.status == "接受申报_运抵正常")
            {
                yunDiZhengChang.status = "运抵正常";
                yunDiZhengChang.insert = true;
            }
            else
            {
                yunDiZhengChang.status = "运抵正常";
                yunDiZhengChang.insert = false;
            }
            statusList.Add(yunDiZhengChang);
            //标记装载放行
            if (tongYiZhuangZaiFangXing.status == "接受申报_同意装载" && tongYiZhuangZaiFangXing.havetime)
            {
                tongYiZhuangZaiFangXing.status = "装载放行";
                tongYiZhuangZaiFangXing.insert = true;
            }
            else
            {
                tongYiZhuangZaiFangXing.status = "装载放行";
                tongYiZhuangZaiFangXing.insert = false;
            }
            statusList.Add(tongYiZhuangZaiFangXing);
            //标记报关单放行
            if (baoGuandanFangXing.status == "已放行" && baoGuandanFangXing.havetime)
            {
                baoGuandanFangXing.status = "报关单放行";
                baoGuandanFangXing.insert = true;
            }
            else
            {
                baoGuandanFangXing.status = "报关单放行";
                baoGuandanFangXing.insert = false;
            }
            statusList.Add(baoGuandanFangXing);
            return statusList;
        }

        /// <summary>
        /// 获取现状态
        /// </summary>
        /// <returns></returns>
        public List<cdstatus> getstatusList_D6()
        {
            // Only the pre-allocation entry goes into the returned list.
            List<cdstatus> statusList = new List<cdstatus>();

            cdstatus jieshoushenbao = new cdstatus(PreAllocationResult, YuPeiShiJian);
            new cdstatus(ArrivalResult, YunDiShiJian);
            new cdstatus(ZhuangZaiJieGuo, ZhuangZaiShiJian);
            new cdstatus(FangXingZhuangTai, FangXingShiJian);

            //标记接受申报
            if (jieshoushenbao.status == "接受申报")
            {
                jieshoushenbao.status = "接受申报";
                jieshoushenbao.insert = true;
            }
            else
            {
                jieshoushenbao.status = "接受申报";
                jieshoushenbao.insert = false;
            }
            statusList.Add(jieshoushenbao);
            return statusList;
        }

        /// <summary>
        /// 获取最后状态
        /// </summary>
        /// <param name="ISMAIN">是否查的拼箱 </param>
        /// <returns></returns>
        public cdstatus getlaststatus_D6(string ISMAIN)
        {
            List<cdstatus> statusList = getstatusList_D6();
            // Keeps the entry with the strictly latest time among those flagged insert, starting
            // from a 1900-01-01 sentinel, so an entry dated on or before it is never picked. For
            // example, PreAllocationResult 接受申报 with a non-blank later time yields status 接受申报 and
            // that time; otherwise the sentinel comes back with an empty status.
            cdstatus edistatus = new cdstatus("", "1900-01-01");
            foreach (cdstatus entry in statusList)
            {
                if (entry.Time > edistatus.Time && entry.insert)
                {
                    // When ISMAIN is "0", a 装载放行 entry is skipped and the search goes on with the
                    // rest.
                    if (!(ISMAIN == "0" && entry.status == "装载放行"))
                    {
                        edistatus.status = entry.status;
                        edistatus.insert = entry.insert;
                        // The time is copied through its formatted text and parsed again, which
                        // drops fractions of a second.
                        edistatus.settime(entry.timestr);
                    }
                }
            }
            return edistatus;
        }

        /// <summary>
        /// A blank or null string maps to the 1900-01-01 sentinel. Other text is parsed by
        /// Convert.ToDateTime with the current culture and throws FormatException when it cannot be
        /// read.
        /// </summary>
        private static DateTime gettime(string timestr)
        {
            if (String.IsNullOrWhiteSpace(timestr))
            {
                return Convert.ToDateTime("1900-01-01");
            }
            else
            {
                return Convert.ToDateTime(timestr);
            }
        }

        #region bean
        /// <summary>
        /// Holds one stage's status label, parsed time and flags. havetime records whether a time
        /// string was given, and insert records whether the stage counts as reached.
        /// </summary>
        public class cdstatus
        {
            public DateTime Time { get; set; }
            public string status { get; set; }
            public bool insert { get; set; }
            public bool havetime { get; set; }

            public string timestr
            {
                get
                {
                    // Any time on the sentinel day prints as empty, matching getlaststatus_time.
                    if (Time.ToString("yyyy-MM-dd") == "1900-01-01")
                    {
                        return "";
                    }
                    else
                    {
                        return Time.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
            }

            public cdstatus(string status, string date)
            {
                this.status = status;
                if (String.IsNullOrWhiteSpace(date))
                {
                    this.havetime = false;
                }
                else
                {
                    this.havetime = true;
                }
                // Parsing happens in the constructor, so a malformed time throws when the entry is
                // built.
                settime(date);
            }

            public void settime(string date)
            {
                this.Time = gettime(date);
            }

            public Boolean needinsert()
            {
                return insert;
            }
        }

        #endregion

        #region 临时方法
        /// <summary>
        /// 临时读取完成
        /// </summary>
        /// <returns></returns>
        public Boolean 临时读取完成()
        {
            // getstatusList always labels its first entry 接受申报, which 读取完成 accepts, so this
            // returns true whenever getstatusList completes; the insert flags are not consulted.
            foreach (cdstatus status in getstatusList())
            {
                if (读取完成(status.status))
                {
                    return true;
                }
            }
            return false;
        }

        Boolean 读取完成(String status)//不会把正确状态，变成错误状态，或者删除掉正确状态，就可以用临时方案。
        {
            // This is a substring test: 接受申报, 装载放行 and 报关单放行 pass, while 运抵正常 does not.
            if (status.IndexOf("接受申报") >= 0 || status.IndexOf("放行") >= 0)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
