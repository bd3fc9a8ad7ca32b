/*
 * Runs invoice reporting automatically for each invoice kind the card enables, stores each
 * successful kind's last reporting date in the settings and saves them once, and hooks a reminder
 * into program exit. RunCommand drives a RemoteReport through CheckStatus and then ProcessMsg for
 * each kind, reading its success flags and dates afterwards. The exit handler YCCBByAutoInfo
 * combines checkIsZQ, which compares the earliest last reporting date with the card clock, and
 * checkIsHasBsZl, which scans the card state for pending clearing flags. SetValid limits both
 * commands to bank tax card mode.
 */
using System;
using System.Collections.Generic;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Framework.Plugin.Core.Util;

using log4net;
using Alritec.FTaxBase;

using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.MainForm;
using Alritec.Framework.MainForm.UpDown;


namespace Alritec.Fwkp.Yccb
{
    public class YCCBByAuto : AbstractCommand
    {
        protected override void RunCommand()
        {
            RemoteReport rb = new RemoteReport();
            rb.bByAuto = true;
            TaxCard m_Tax = TaxCardFactory.CreateTaxCard();
            string sLastGetSuccessDate = m_Tax.TaxClock.ToString("yyyy-MM-dd");

            // When CheckStatus fails, nothing is reported or saved, but the exit reminder is still
            // subscribed; the handler is taken off before it is added, so it runs once at exit
            // however often the command ran.
            if (rb.CheckStatus() == true)
            {
                //增票抄报
                if (rb.ISZP == true)
                {
                    // Each kind follows the same pattern: ProcessMsg runs the report for that
                    // kind, then its ISCB flag decides whether the date held on the report object
                    // is written to settings, so a failed kind keeps its previously stored date.
                    rb.ProcessMsg(StatusCodes.StatusValues.ModeDefault, StringTable.TextTable.LookupTextOne);
                    if (rb.ISCBZP)
                    {
                        PropertyUtil.SetValue(AttributeName.ZPCSDateName, rb.dtZPLastCSDate.ToString("yyyy-MM-dd"));
                    }
                }

                //货运抄报
                if (rb.ISHY == true)
                {
                    rb.ProcessMsg(StatusCodes.StatusValues.ModeEleven, StringTable.TextTable.LookupTextTwo);
                    if (rb.ISCBHy)
                    {
                        PropertyUtil.SetValue(AttributeName.HYCSDateName, rb.dtHYLastCSDate.ToString("yyyy-MM-dd"));
                    }
                }

                //机动车抄报
                if (rb.ISJDC == true)
                {
                    rb.ProcessMsg(StatusCodes.StatusValues.ModeTwelve, StringTable.TextTable.LookupTextThree);
                    if (rb.ISCBJDC)
                    {
                        PropertyUtil.SetValue(AttributeName.JDCCSDateName, rb.dtJDCLastCSDate.ToString("yyyy-MM-dd"));
                    }
                }

                //卷式票抄报
                if (rb.ISJSP == true)
                {
                    rb.ProcessMsg(StatusCodes.StatusValues.ModeForty, StringTable.TextTable.LookupTextFour);
                    if (rb.ISCBJSFP)
                    {
                        PropertyUtil.SetValue(AttributeName.JSPCSDateName, rb.dtJSPLastCSDate.ToString("yyyy-MM-dd"));
                    }
                }

                // One save after all four kinds persists the dates set above together; if no kind
                // succeeded, the settings are saved unchanged.
                PropertyUtil.Save();
                // The combined notice needs all four success flags to be true; any single false
                // flag skips it.
                if (rb.ISCBZP && rb.ISCBHy && rb.ISCBJDC && rb.ISCBJSFP)
                {
                    MessageManager.ShowMsgBox("INP-611129", "INP-631115", new string[] { "INP-431118" });
                }
            }
            //退出系统前进行抄报情况提示
            FormMain.ExecuteBeforeExitEvent -= new FormMain.ExecuteBeforeExitDelegate(YCCBByAutoInfo);
            FormMain.ExecuteBeforeExitEvent += new FormMain.ExecuteBeforeExitDelegate(YCCBByAutoInfo);
        }

        /// <summary>
        /// 判断是否定期
        /// </summary>
        /// <returns>是定期，返回true，不是定期返回false</returns>
        public bool checkIsZQ()
        {
            // Stays false unless the whole comparison finishes; any exception, such as a list from
            // GetCSDate with fewer than two entries or a string that does not convert to a date,
            // is logged and the method reports that nothing is due.
            bool isZQ = false;
            TaxCard m_Tax = TaxCardFactory.CreateTaxCard();
            ILog logger = LogUtil.GetLogger<RemoteReport>();
            try
            {
                // Kinds the card does not enable keep DateTime's default value, and they still
                // take part in the comparison below.
                DateTime dtZPLastCSDate = new DateTime();
                DateTime dtHYLastCSDate = new DateTime();
                DateTime dtJDCLastCSDate = new DateTime();
                DateTime dtJSPLastCSDate = new DateTime();

                List<string> strCSDate;

                if (m_Tax.QYLX.ISPTFP)
                {
                    // Only the second entry of the list is used as the last reporting date, and
                    // the first matching flag wins, so a card with both ISPTFP and ISZYFP is read
                    // with the first query only.
                    strCSDate = m_Tax.GetCSDate(2);
                    dtZPLastCSDate = Convert.ToDateTime(strCSDate[1]);
                }
                else if (m_Tax.QYLX.ISZYFP)
                {
                    strCSDate = m_Tax.GetCSDate(0);
                    dtZPLastCSDate = Convert.ToDateTime(strCSDate[1]);
                }

                // This slot is filled by at most one of three kinds, checked in this order; dates
                // for ISPTFPDZ and ISPTFPJSP are compared under the same variable as ISJDC.
                if (m_Tax.QYLX.ISJDC)
                {
                    strCSDate = m_Tax.GetCSDate(12);
                    dtJDCLastCSDate = Convert.ToDateTime(strCSDate[1]);
                }
                else if (m_Tax.QYLX.ISPTFPDZ)
                {
                    strCSDate = m_Tax.GetCSDate(51);
                    dtJDCLastCSDate = Convert.ToDateTime(strCSDate[1]);
                }
                else if (m_Tax.QYLX.ISPTFPJSP)
                {
                    strCSDate = m_Tax.GetCSDate(41);
                    dtJDCLastCSDate = Convert.ToDateTime(strCSDate[1]);
                }

                if (m_Tax.QYLX.ISHY)
                {
                    strCSDate = m_Tax.GetCSDate(11);
                    dtHYLastCSDate = Convert.ToDateTime(strCSDate[1]);
                }

                // Formatting as yyyyMMdd and converting to int turns later days into larger
                // numbers, so plain integer comparison orders them by day.
                int ZHZPCSDate = Convert.ToInt32(dtZPLastCSDate.ToString("yyyyMMdd"));
                int JDCINVCSDate = Convert.ToInt32(dtJDCLastCSDate.ToString("yyyyMMdd"));
                int HYCSDate = Convert.ToInt32(dtHYLastCSDate.ToString("yyyyMMdd"));
                // Each pair keeps the smaller value, but a side equal to 10101 (an unset date) counts
                // as absent: with ZHZPCSDate 10101 and a larger JDCINVCSDate, MinDate becomes
                // JDCINVCSDate; with JDCINVCSDate 10101 and MinDate at or above it, MinDate stays.
                int MinDate = ZHZPCSDate;
                if (MinDate < JDCINVCSDate)
                {
                    if (MinDate == 10101)
                    {
                        MinDate = JDCINVCSDate;
                    }
                }
                else
                {
                    if (JDCINVCSDate != 10101)
                    {
                        MinDate = JDCINVCSDate;
                    }
                }
                if (MinDate < HYCSDate)
                {
                    if (MinDate == 10101)
                    {
                        MinDate = HYCSDate;
                    }
                }
                else
                {
                    if (HYCSDate != 10101)
                    {
                        MinDate = HYCSDate;
                    }
                }

                // The comparison uses GetCardClock rather than the TaxClock read in RunCommand; a
                // minimum on or before that day means reporting is due.
                int iSysclock = Convert.ToInt32(m_Tax.GetCardClock().ToString("yyyyMMdd"));
                if (MinDate <= iSysclock)
                {
                    isZQ = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
            return isZQ;
        }


        /// <summary>
        /// 判断是否是发票证销情形
        /// </summary>
        /// <returns>true表示存在普通发票证销或专业发票或者货运发票证销，false表示不存在发票证销情形</returns>
        public bool checkIsHasBsZl()
        {
            // Card-level flags are checked first and return at once; otherwise the first invoice
            // kind with either flag equal to 1 ends the scan, and an empty list leaves the result
            // false.
            bool flag = false;
            TaxCard m_tax = TaxCardFactory.CreateTaxCard();
            if (m_tax.StateInfo.TBRepInfo == 1 || m_tax.StateInfo.ICRepInfo == 1)
            {
                flag = true;
                return flag;
            }
            foreach (InvTypeInfo invtype in m_tax.StateInfo.InvTypeInfo)
            {
                if (invtype.ICRepInfo == 1 || invtype.JSPRepInfo == 1)
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }


        /// <summary>
        /// 定期抄报提醒、发票证销提醒
        /// </summary>
        public void YCCBByAutoInfo()
        {
            TaxCard m_Tax = TaxCardFactory.CreateTaxCard();

            // The due reminder is suppressed while clearing is pending, so at that check it shows
            // only when no clearing flag is set; each call to checkIsHasBsZl reads a new card
            // object.
            if (this.checkIsZQ() && !this.checkIsHasBsZl())
            {
                MessageManager.ShowMsgBox("INP-611129", new string[] { "INP-431136" });
            }

            if (checkIsHasBsZl()) //true表示存在普通发票证销或专业发票或者货运发票证销
            {
                MessageManager.ShowMsgBox("INP-611129", new string[] { "INP-431127" });
            }
        }

        protected override bool SetValid()
        {
            TaxCard m_Tax = TaxCardFactory.CreateTaxCard();

            // Enabled only in bank tax card mode and for cards not marked ISTDQY.
            return m_Tax.TaxMode == CTaxCardMode.BankTaxCard && !m_Tax.QYLX.ISTDQY;
        }
    }
}
