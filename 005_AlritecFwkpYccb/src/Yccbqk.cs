/*
 * Queries the remote reporting status for each invoice area, saves the last reported date of every
 * area that finished, and turns the outcome into either a result dictionary (QKService) or a
 * message box (RemoteClearingRunner). Both paths take the same steps in the same order: create a
 * RemoteReport, call CheckStatus, call ProcessMsg for each enabled area, write dates with
 * PropertyUtil.SetValue, then call PropertyUtil.Save once. On failure, one string is built by
 * appending text area by area, and the pieces depend on the taxCard.QYLX flags and on
 * taxCard.InvEleKindCode. The two commands only check validity and call
 * RemoteClearingRunner.Execute, and they differ only in the auto flag they pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Fwkp.Yccb
{
    /// <summary>
    /// Runs the reporting check and returns the outcome as data instead of showing dialogs.
    /// </summary>
    public class QKService : AbstractService
    {
                /// <summary>
                /// Returns a one-element array holding a dictionary with keys ret and msg. ret is
                /// "0" only when all four ISQK flags are true after processing, and "-1" when any
                /// of them is false or an exception is thrown. When CheckStatus returns false, both
                /// ret and msg stay "".
                /// </summary>
                protected override object[] doService(object[] param)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            // Both keys exist from the start, so a caller can read them even on the paths that
            // never write them.
            result.Add("ret", "");
            result.Add("msg", "");
            try
            {
                RemoteReport remoteReport = new RemoteReport();
                Alritec.FTaxBase.TaxCard taxCard = Alritec.Framework.Plugin.Core.TaxCardFactory.CreateTaxCard();
                string currentDate = taxCard.TaxClock.ToString("yyyyMMdd");
                // When this is false, no area is processed and PropertyUtil.Save is not called.
                if (remoteReport.CheckStatus())
                {
                    //增票片区
                    if (remoteReport.ISZP)
                    {
                        // ISQKZP and dtZPLastCSDate are read only after ProcessMsg has run for
                        // this area, and each area below keeps the same order.
                        remoteReport.ProcessMsg("ZP", "增值税");
                        //金税盘，税控盘
                        if (remoteReport.ISQKZP)
                        {
                            PropertyUtil.SetValue(Alritec.Framework.MainForm.UpDown.AttributeName.ZPQKDateName, remoteReport.dtZPLastCSDate.ToString("yyyyMMdd"));
                        }

                    }
                    //货运片区
                    if (remoteReport.ISHY)
                    {
                        remoteReport.ProcessMsg("HY", "货运");
                        if (remoteReport.ISQKHY)
                        {
                            PropertyUtil.SetValue(Alritec.Framework.MainForm.UpDown.AttributeName.HYQKDateName, remoteReport.dtHYLastCSDate.ToString("yyyyMMdd"));
                        }
                    }
                    //机动车片区
                    if (remoteReport.ISJDC)
                    {
                        remoteReport.ProcessMsg("JDC", "机动车");
                        if (remoteReport.ISQKJDC)
                        {
                            PropertyUtil.SetValue(Alritec.Framework.MainForm.UpDown.AttributeName.JDCQKDateName,remoteReport.dtJDCLastCSDate.ToString("yyyyMMdd"));
                        }

                    }
                    //机打票片区
                    if (remoteReport.ISJSP)
                    {
                        remoteReport.ProcessMsg("JSP", "机打票");
                        if (remoteReport.ISQKJSP)
                        {
                            PropertyUtil.SetValue(Alritec.Framework.MainForm.UpDown.AttributeName.JSPQKDateName, remoteReport.dtJSPLastCSDate.ToString("yyyyMMdd"));
                        }

                    }
                    // Save runs once after all SetValue calls, so dates for areas that finished
                    // are persisted even when the overall result below is a failure.
                    PropertyUtil.Save();
                    // All four ISQK flags must be true for success, including those of areas whose
                    // IS flag was false and which ProcessMsg never handled.
                    if (remoteReport.ISQKZP && remoteReport.ISQKHY && remoteReport.ISQKJDC && remoteReport.ISQKJSP)
                    {
                        result["ret"] = "0";
                        result["msg"] = "抄报税成功!";
                    }
                    else
                    {

                        // Each section that applies appends to error, so the message always lists
                        // ZP, then HY, then JDC, then JSP.
                        result["ret"] = "-1";
                        string error = "";
                        if (taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP)//只适用于增值税普通发票 and 增值税专用发票
                        {
                            //增票处理//
                            if (!remoteReport.ISQKZP)
                            {
                                // The first sentence depends on ISPTFPDZ and InvEleKindCode. With
                                // ISPTFPDZ true, code 61 picks the electronic-disk sentence and
                                // code 51 picks the standard one. With ISPTFPDZ false, the
                                // standard one is used. With ISPTFPDZ true and any other code, no
                                // date sentence is added.
                                if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP) && (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 61))//增值税电子专用发票
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";请使用发票电子版盘完成报税操作!";
                                }
                                else if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP) && (!taxCard.QYLX.ISPTFPDZ || (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 51)))//增值税普通发票还有增值税电子普通发票
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";请使用发票版盘完成报税操作!";
                                }
                                else if ( !taxCard.QYLX.ISPTFP && !taxCard.QYLX.ISZYFP  && (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 61))//增值税电子卷票发票
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";请使用增值税电子发票卷票税控盘完成报税操作!";
                                }
                                // QKZPMESS and the insert prompt are appended whichever sentence
                                // was chosen, including when none was.
                                error += remoteReport.QKZPMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                            else
                            {
                                // ZP has already reported, but another area has not. Only code 61
                                // changes the wording, to the sentence saying the disk has already
                                // reported; the rest matches the unreported case.
                                if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP) && (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 61))//增值税电子专用发票
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";税控盘已经报税,请插入电子票版盘!";
                                }
                                else if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP) && (!taxCard.QYLX.ISPTFPDZ || (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 51)))//增值税普通发票还有增值税电子普通发票
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";请使用发票版盘完成报税操作!";
                                }
                                else if (!taxCard.QYLX.ISPTFP && !taxCard.QYLX.ISZYFP && (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 61))//增值税电子卷票发票
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";请使用增值税电子发票卷票税控盘完成报税操作!";
                                }
                                error += remoteReport.QKZPMESS;
                                error += "请插入未报税盘后继续操作。";
                            }

                        }
                        // For any HY card the appended text is the HY date, QKHYMESS and the
                        // insert prompt, whatever the value of ISQKHY.
                        if (taxCard.QYLX.ISHY)//适用于小规模货运
                        {
                            //货运处理//
                            if (!remoteReport.ISQKHY)
                            {
                                error += "系统最近报税日期是" + remoteReport.dtHYLastCSDate.ToString("yyyy年MM月dd日") + ";";
                                error += remoteReport.QKHYMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                            else
                            {
                                if (taxCard.QYLX.ISHY)
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtHYLastCSDate.ToString("yyyy年MM月dd日") + ";";
                                    error += remoteReport.QKHYMESS;
                                    error += "请插入未报税盘后继续操作。";
                                }
                            }
                        }
                        //机动车//
                        if (taxCard.QYLX.ISJDC || taxCard.QYLX.ISPTFPDZ)
                        {
                            // The JDC section runs for ISJDC cards and also for ISPTFPDZ cards.
                            // Both use dtJDCLastCSDate as the date.
                            if (taxCard.QYLX.ISJDC)
                            {
                                // The Contains check writes the date prefix only once. For
                                // example, if ISJDC is true and ISPTFPDZ is true with code 51, the
                                // first block adds the date and the marker, and the second block
                                // sees the marker and appends only the marker again.
                                if (!error.Contains("，机动车统"))
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtJDCLastCSDate.ToString("yyyy年MM月dd日") + "，机动车统";
                                }
                                else
                                {
                                    error += "，机动车统";
                                }
                            }
                            if (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 51)
                            {
                                if (!error.Contains("，机动车统"))
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtJDCLastCSDate.ToString("yyyy年MM月dd日") + "，机动车统";
                                }
                                else
                                {
                                    error += "，机动车统";
                                }
                            }
                            // The section ends with one of two fixed labels chosen by ISQKJDC,
                            // followed by QKJDCMESS and the insert prompt. The else-if test
                            // repeats the enclosing condition, so one label is always written.
                            if (!remoteReport.ISQKJDC)
                            {
                                error += "一次报税数据";
                                error += remoteReport.QKJDCMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                            else if (taxCard.QYLX.ISJDC || taxCard.QYLX.ISPTFPDZ)
                            {
                                error += "二次报税数据";
                                error += remoteReport.QKJDCMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                        }

                        // For ISPTFPJSP cards, the JSP date, QKJSFPMESS and the insert prompt are
                        // appended in both branches.
                        if (taxCard.QYLX.ISPTFPJSP)
                        {
                            //机打票税控盘处理//
                            if (!remoteReport.ISQKJSP)
                            {
                                error += "系统最近报税日期是" + remoteReport.dtJSPLastCSDate.ToString("yyyy年MM月dd日") + ";";
                                error += remoteReport.QKJSFPMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                            else if (taxCard.QYLX.ISPTFPJSP)
                            {
                                error += "系统最近报税日期是" + remoteReport.dtJSPLastCSDate.ToString("yyyy年MM月dd日") + ";";
                                error += remoteReport.QKJSFPMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                        }

                        // msg can be empty while ret is "-1" when none of the card flags tested
                        // above is set.
                        result["msg"] = error;
                    }



                }

            }
            catch (Exception ex)
            {
                // This catches exceptions from card creation, the remote calls and the property
                // store alike. msg carries only the exception text, and dates set before the throw
                // are not saved if Save was not reached.
                result["ret"] = "-1";
                result["msg"] = ex.Message;
            }
            // Callers read the dictionary as element 0 of the returned array.
            return new Object[] { result };
        }

    }

    /// <summary>
    /// 自动抄报
    /// </summary>
    public sealed class AuotQkCommand : Alritec.Framework.Plugin.Core.Command.AbstractCommand
    {
        /// <summary>
        /// Assigned in the constructor with RemoteClearingRunner as the logger type, and used only
        /// to log before and after the run.
        /// </summary>
        private log4net.ILog m_Log = null;
        /// <summary>
        /// Passes false, so a failed check shows no failure dialog. Dates are still saved, the
        /// success dialog still appears when all areas finished, and the status refresh still runs.
        /// </summary>
        sealed protected override void RunCommand()
        {
            m_Log.Error("自动抄报");
            RemoteClearingRunner.Execute(false);
            m_Log.Error("自动抄报完成");
        }
        /// <summary>
        /// The command is valid only for a card in BigTax mode whose ISTDQY flag is false. The card
        /// is obtained from TaxCardFactory on every call.
        /// </summary>
        protected override bool SetValid()
        {
            Alritec.FTaxBase.TaxCard taxCard = Alritec.Framework.Plugin.Core.TaxCardFactory.CreateTaxCard();
            bool isValid = taxCard.TaxMode == Alritec.FTaxBase.CTaxCardMode.BigTax && (taxCard.QYLX.ISTDQY == false);
            return isValid;
        }

        public AuotQkCommand()
        {
            m_Log = LogUtil.GetLogger<RemoteClearingRunner>();
        }
    }

    /// <summary>
    /// 报税进度查询
    /// </summary>
    public sealed class JgcxCommand : Alritec.Framework.Plugin.Core.Command.AbstractCommand
    {
        /// <summary>
        /// Passes true, so a failed check shows the assembled failure text in a dialog.
        /// </summary>
        sealed protected override void RunCommand()
        {
            RemoteClearingRunner.Execute(true);
        }
        /// <summary>
        /// Uses the same validity rule as AuotQkCommand.
        /// </summary>
        protected override bool SetValid()
        {
            Alritec.FTaxBase.TaxCard taxCard = Alritec.Framework.Plugin.Core.TaxCardFactory.CreateTaxCard();
            return taxCard.TaxMode == Alritec.FTaxBase.CTaxCardMode.BigTax && (taxCard.QYLX.ISTDQY == false);
        }
    }

    /// <summary>
    /// Called by both commands. It follows the same steps as QKService.doService but reports
    /// through dialogs and then refreshes the main form status.
    /// </summary>
    public class RemoteClearingRunner
    {
        /// <summary>
        /// 报税进度查询
        /// </summary>
        /// <param name="auto">是否弹出提示框</param>
        public static void Execute(bool auto)
        {
            Alritec.FTaxBase.TaxCard taxCard = Alritec.Framework.Plugin.Core.TaxCardFactory.CreateTaxCard();
            string currentDate = taxCard.TaxClock.ToString("yyyyMMdd");
            RemoteReport remoteReport = new RemoteReport();
            // When CheckStatus is false, nothing is saved or shown, and control goes straight to
            // the status refresh at the end.
            if (remoteReport.CheckStatus())
            {
                //增票
                if (remoteReport.ISZP)
                {
                    remoteReport.ProcessMsg("ZP", "增值税");
                    if (remoteReport.ISQKZP)
                    {
                        PropertyUtil.SetValue(Alritec.Framework.MainForm.UpDown.AttributeName.ZPQKDateName, remoteReport.dtZPLastCSDate.ToString("yyyyMMdd"));
                    }
                }
                //货运
                if (remoteReport.ISHY)
                {
                    remoteReport.ProcessMsg("HY", "货运");
                    if (remoteReport.ISQKHY)
                    {
                        PropertyUtil.SetValue(Alritec.Framework.MainForm.UpDown.AttributeName.HYQKDateName, remoteReport.dtHYLastCSDate.ToString("yyyyMMdd"));
                    }
                }
                //机动车
                if (remoteReport.ISJDC)
                {
                    remoteReport.ProcessMsg("JDC", "机动车");
                    if (remoteReport.ISQKJDC)
                    {
                        PropertyUtil.SetValue(Alritec.Framework.MainForm.UpDown.AttributeName.JDCQKDateName, remoteReport.dtJDCLastCSDate.ToString("yyyyMMdd"));
                    }
                }
                //机打
                if (remoteReport.ISJSP)
                {
                    remoteReport.ProcessMsg("JSP", "机打票");
                    if (remoteReport.ISQKJSP)
                    {
                        PropertyUtil.SetValue(Alritec.Framework.MainForm.UpDown.AttributeName.JSPQKDateName, remoteReport.dtJSPLastCSDate.ToString("yyyyMMdd"));
                    }
                }
                // This single Save persists every date set above, before the result is reported.
                PropertyUtil.Save();
                if (remoteReport.ISQKZP && remoteReport.ISQKHY
                    && remoteReport.ISQKJDC && remoteReport.ISQKJSP)
                {
                    // The success dialog appears only when all four ISQK flags are true, and
                    // ResetForm follows it.
                    Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("抄报税成功!");
                    Alritec.Framework.MainForm.FormMain.ResetForm();
                }
                else
                {
                    // With auto false, a failed check adds nothing visible beyond the saved dates
                    // and the refresh below.
                    if (auto)
                    {
                        string error = "";
                        // The assembly below follows QKService.doService rule for rule, so any
                        // change to a message or condition has to be made in both places to keep
                        // them alike.
                        if (taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP)
                        {
                            //增票处理//
                            if (!remoteReport.ISQKZP)
                            {
                                // Same choice as in QKService: ISPTFPDZ with code 61 gives the
                                // electronic-disk sentence, code 51 or ISPTFPDZ false gives the
                                // standard sentence, and any other code adds no date sentence.
                                if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP) && (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 61))//增值税电子专用发票
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";请使用发票电子版盘完成报税操作!";
                                }
                                else if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP) && (!taxCard.QYLX.ISPTFPDZ || (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 51)))//增值税普通发票还有增值税电子普通发票
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";请使用发票版盘完成报税操作!";
                                }
                                else if (!taxCard.QYLX.ISPTFP && !taxCard.QYLX.ISZYFP && (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 61))//增值税电子卷票发票
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";请使用增值税电子发票卷票税控盘完成报税操作!";
                                }
                                error += remoteReport.QKZPMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                            else
                            {
                                if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP) && (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 61))//增值税电子专用发票
                                {
                                    // ZP has already reported here, so code 61 uses the sentence
                                    // saying the disk has already reported. The other cases match
                                    // the unreported branch.
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";税控盘已经报税,请插入电子票版盘!";
                                }
                                else if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP) && (!taxCard.QYLX.ISPTFPDZ || (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 51)))//增值税普通发票还有增值税电子普通发票
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";请使用发票版盘完成报税操作!";
                                }
                                else if (!taxCard.QYLX.ISPTFP && !taxCard.QYLX.ISZYFP && (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 61))//增值税电子卷票发票
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtZPLastCSDate.ToString("yyyy年MM月dd日") + ";请使用增值税电子发票卷票税控盘完成报税操作!";
                                }
                                error += remoteReport.QKZPMESS;
                                error += "请插入未报税盘后继续操作。";
                            }

                        }
                        // For HY cards the same three pieces are appended whether or not ISQKHY is
                        // true.
                        if (taxCard.QYLX.ISHY)
                        {
                            //货运处理////
                            if (!remoteReport.ISQKHY)//小规模货运
                            {
                                error += "系统最近报税日期是" + remoteReport.dtHYLastCSDate.ToString("yyyy年MM月dd日") + ";";
                                error += remoteReport.QKHYMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                            else if (taxCard.QYLX.ISHY)
                            {
                                error += "系统最近报税日期是" + remoteReport.dtHYLastCSDate.ToString("yyyy年MM月dd日") + ";";
                                error += remoteReport.QKHYMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                        }
                        //机动车////
                        if (taxCard.QYLX.ISJDC || taxCard.QYLX.ISPTFPDZ)
                        {
                            if (taxCard.QYLX.ISJDC)
                            {
                                // Writes the date prefix only on the first pass, so a card
                                // matching both JDC conditions gets one date and two marker
                                // strings.
                                if (!error.Contains("，机动车统"))
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtJDCLastCSDate.ToString("yyyy年MM月dd日") + "，机动车统";
                                }
                                else
                                {
                                    error += "，机动车统";
                                }
                            }
                            if (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 51)
                            {
                                if (!error.Contains("，机动车统"))
                                {
                                    error += "系统最近报税日期是" + remoteReport.dtJDCLastCSDate.ToString("yyyy年MM月dd日") + "，机动车统";
                                }
                                else
                                {
                                    error += "，机动车统";
                                }
                            }
                            // The label depends only on ISQKJDC. The else-if repeats the enclosing
                            // test, so one label is always appended.
                            if (!remoteReport.ISQKJDC)
                            {
                                error += "一次报税数据";
                                error += remoteReport.QKJDCMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                            else if (taxCard.QYLX.ISJDC || taxCard.QYLX.ISPTFPDZ)
                            {
                                error += "二次报税数据";
                                error += remoteReport.QKJDCMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                        }
                        // The JSP text is the same in both branches: the date, QKJSFPMESS and the
                        // insert prompt.
                        if (taxCard.QYLX.ISPTFPJSP)
                        {
                            //机打票税控盘处理//
                            if (!remoteReport.ISQKJSP)
                            {
                                error += "系统最近报税日期是" + remoteReport.dtJSPLastCSDate.ToString("yyyy年MM月dd日") + ";";
                                error += remoteReport.QKJSFPMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                            else if (taxCard.QYLX.ISPTFPJSP)
                            {
                                error += "系统最近报税日期是" + remoteReport.dtJSPLastCSDate.ToString("yyyy年MM月dd日") + ";";
                                error += remoteReport.QKJSFPMESS;
                                error += "请插入未报税盘后继续操作。";
                            }
                        }
                        // error may be empty when none of the tested card flags is set, and then
                        // only the fixed heading text is shown.
                        Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("报税未完成\n", error);
                    }

                }
            }
            // Runs whether CheckStatus passed or failed, so the main form status is refreshed
            // after every normal return.
            Alritec.Framework.MainForm.FormMain.RefreashStatus();
            // The card's state is read again with false as the argument as the last step of every
            // run that does not throw.
            taxCard.GetStateInfo(false);
        }
    }
}
