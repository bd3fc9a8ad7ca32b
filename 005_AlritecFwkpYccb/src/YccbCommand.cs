/*
 * Runs invoice reporting on demand for each enabled kind, saves each successful kind's last
 * reporting date, then tells the user the outcome. After the RemoteReport calls, it refreshes the
 * main form status and rereads the card state before choosing which message to show. Full success
 * and two card return codes end the command early. Otherwise one failure text is built by
 * appending a section for each enabled kind, with that kind's last date and the report's own
 * message, and it is shown in a single box.
 */
using System;
using System.Linq;
using Alritec.Framework.Plugin.Core.Command;
using log4net;
using Alritec.FTaxBase;

using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.MainForm;
using Alritec.Framework.MainForm.UpDown;
using System.Windows.Forms;

namespace Alritec.Fwkp.Yccb
{
    public sealed class YccbCommand : AbstractCommand
    {
        protected override void RunCommand()
        {
            RemoteReport rb = new RemoteReport();
            TaxCard m_Tax = TaxCardFactory.CreateTaxCard();
            string sLastGetSuccessDate = m_Tax.TaxClock.ToString("yyyy-MM-dd");

            // Without a successful CheckStatus, nothing is reported, saved or shown.
            if (rb.CheckStatus() == true)
            {
                //增票抄报
                if (rb.ISZP == true)
                {
                    // ProcessMsg runs first, and the date is stored only when that kind's success
                    // flag is set.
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

                // Settings are saved before any message, so stored dates persist even when the
                // failure box follows.
                PropertyUtil.Save();
                Alritec.Framework.Plugin.Core.Util.LogUtil.GetLogger<YccbCommand>().Info("报税过程执行完成--YccbCommand.RunCommand!");
                FormMain.RefreashStatus();//刷新状态
                // State is reread after reporting; the count check keeps the log line from
                // indexing an empty list.
                m_Tax.GetStateInfo(false);
                if (m_Tax.StateInfo.InvTypeInfo.Count > 0)
                {
                    Alritec.Framework.Plugin.Core.Util.LogUtil.GetLogger<YccbCommand>().Info("YccbCommand的StateInfo.InvTypeInfo[0].IsRepTime是：" + m_Tax.StateInfo.InvTypeInfo[0].IsRepTime);
                }

                // All four success flags must be true for the success box; any false flag falls
                // through to the error handling below.
                if (rb.ISCBZP && rb.ISCBHy && rb.ISCBJDC && rb.ISCBJSFP)
                {
                    Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-631115");
                    return;
                }

                //录卡时的错误代码
                if (m_Tax.RetCode == 250 || m_Tax.RetCode == 777)
                {
                    // Shown for either of the two card return codes checked above, in place of the
                    // per-kind failure list.
                    Alritec.Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(m_Tax.ErrCode);
                    return;
                }

                // The failure text starts empty and is the message's argument; each section below begins with a
                // line break, so every kind's text starts on its own line.
                string CBFai = "";
                if (m_Tax.QYLX.ISPTFP || m_Tax.QYLX.ISZYFP)
                {
                    // The label depends on ISPTFPDZ and InvEleKindCode: with ISPTFPDZ and code 61
                    // the electronic invoice label is used, without ISPTFPDZ or with code 51 the
                    // plain label is used, and any other code adds only CBZPMESS; a failed kind
                    // reads not reported, while a successful one reads not submitted successfully.
                    if (rb.ISCBZP == false)
                    {
                        if ((m_Tax.QYLX.ISPTFP || m_Tax.QYLX.ISZYFP) && (m_Tax.QYLX.ISPTFPDZ && m_Tax.InvEleKindCode == 61))   //机动车发票税控上增值税专票[专业发票]   
                        {
                            CBFai += "\r\n电子增值税发票  " + rb.dtZPLastCSDate.ToString("yyyy-MM-dd") + " 未抄报;";
                        }
                        else if ((m_Tax.QYLX.ISPTFP || m_Tax.QYLX.ISZYFP) && (!m_Tax.QYLX.ISPTFPDZ || (m_Tax.QYLX.ISPTFPDZ && m_Tax.InvEleKindCode == 51)))     //增值税发票税控上增值税专票[专业发票]	
                        {
                            CBFai += "\r\n增值税发票  " + rb.dtZPLastCSDate.ToString("yyyy-MM-dd") + " 未抄报;";
                        }
                        else if (!(m_Tax.QYLX.ISPTFP || m_Tax.QYLX.ISZYFP) && (m_Tax.QYLX.ISPTFPDZ && m_Tax.InvEleKindCode == 61))                             //机动车发票税控上增值税发票
                        {
                            CBFai += "\r\n增值税发票  " + rb.dtZPLastCSDate.ToString("yyyy-MM-dd") + " 未抄报;";
                        }
                        CBFai += rb.CBZPMESS;
                        CBFai += "\r\n";
                    }
                    else
                    {
                        if ((m_Tax.QYLX.ISPTFP || m_Tax.QYLX.ISZYFP) && (m_Tax.QYLX.ISPTFPDZ && m_Tax.InvEleKindCode == 61))   //机动车发票税控上增值税专票[专业发票]   
                        {
                            CBFai += "\r\n电子增值税发票  " + rb.dtZPLastCSDate.ToString("yyyy-MM-dd") + " 未报送成功;";
                        }
                        else if ((m_Tax.QYLX.ISPTFP || m_Tax.QYLX.ISZYFP) && (!m_Tax.QYLX.ISPTFPDZ || (m_Tax.QYLX.ISPTFPDZ && m_Tax.InvEleKindCode == 51)))     //增值税发票税控上增值税专票[专业发票]	
                        {
                            CBFai += "\r\n增值税发票  " + rb.dtZPLastCSDate.ToString("yyyy-MM-dd") + " 未报送成功;";
                        }
                        else if (!(m_Tax.QYLX.ISPTFP || m_Tax.QYLX.ISZYFP) && (m_Tax.QYLX.ISPTFPDZ && m_Tax.InvEleKindCode == 61))                             //机动车发票税控上增值税发票
                        {
                            CBFai += "\r\n增值税发票  " + rb.dtZPLastCSDate.ToString("yyyy-MM-dd") + " 未报送成功;";
                        }
                        CBFai += rb.CBZPMESS;
                        CBFai += "\r\n";
                    }
                }
                // The freight section uses the same two texts, chosen by ISCBHy, and both branches
                // append CBHYMESS.
                if (m_Tax.QYLX.ISHY == true)
                {
                    if (rb.ISCBHy == false)
                    {
                        CBFai += "\r\n货物运输业增值税专用发票 " + rb.dtHYLastCSDate.ToString("yyyy-MM-dd") + " 未抄报;";
                        CBFai += rb.CBHYMESS;
                        CBFai += "\r\n";
                    }
                    else if (m_Tax.QYLX.ISHY == true)
                    {
                        CBFai += "\r\n货物运输业增值税专用发票 " + rb.dtHYLastCSDate.ToString("yyyy-MM-dd") + " 未报送成功;";
                        CBFai += rb.CBHYMESS;
                        CBFai += "\r\n";
                    }
                }
                // This section can get two headings when both ISJDC and ISPTFPDZ with code 51
                // hold; if the phrase checked by Contains already appears in the text built so
                // far, only a short heading without the date is added.
                if (m_Tax.QYLX.ISJDC || m_Tax.QYLX.ISPTFPDZ)
                {
                    if (m_Tax.QYLX.ISJDC)
                    {
                        if (CBFai.Contains("机动车销售统一发票最近一次抄报") == false)
                        {
                            CBFai += "\r\n机动车销售统一发票 " + rb.dtJDCLastCSDate.ToString("yyyy-MM-dd") + " 未抄报";
                        }
                        else
                        {
                            CBFai += "机动车销售统一发票未抄报";
                        }
                    }

                    if (m_Tax.QYLX.ISPTFPDZ && m_Tax.InvEleKindCode == 51)
                    {
                        if (CBFai.Contains("机动车销售统一发票最近一次抄报") == false)
                        {
                            CBFai += "\r\n机动车销售统一发票 " + rb.dtJDCLastCSDate.ToString("yyyy-MM-dd") + " 未抄报";
                        }
                        else
                        {
                            CBFai += "机动车销售统一发票未抄报";
                        }
                    }

                    // Both branches append the same error label and CBJDCMESS, so the section ends
                    // the same way whatever ISCBJDC is.
                    if (rb.ISCBJDC == false)
                    {
                        CBFai += ";\r\n错误信息:";
                        CBFai += rb.CBJDCMESS;
                        CBFai += "\r\n";
                    }
                    else
                    {
                        CBFai += ";\r\n错误信息:";
                        CBFai += rb.CBJDCMESS;
                        CBFai += "\r\n";
                    }
                }
                // The roll-ticket section follows the freight pattern, using the JSP flag, date
                // and message.
                if (m_Tax.QYLX.ISPTFPJSP)
                {
                    if (rb.ISCBJSFP == false)
                    {
                        if (m_Tax.QYLX.ISPTFPJSP)
                        {
                            CBFai += "\r\n增值税普通发票(卷票) " + rb.dtJSPLastCSDate.ToString("yyyy-MM-dd") + " 未抄报;";
                            CBFai += rb.CBJSPMESS;
                            CBFai += "\r\n";
                        }
                    }
                    else
                    {
                        if (m_Tax.QYLX.ISPTFPJSP)
                        {
                            CBFai += "\r\n增值税普通发票(卷票) " + rb.dtJSPLastCSDate.ToString("yyyy-MM-dd") + " 未报送成功;";
                            CBFai += rb.CBJSPMESS;
                            CBFai += "\r\n";
                        }
                    }
                }

                // One box shows everything collected, with the built text passed as its argument.
                MessageManager.ShowMsgBox("INP-641106", new string[] { CBFai });
            }
        }

        protected override bool SetValid()
        {
            TaxCard m_Tax = TaxCardFactory.CreateTaxCard();

            // Same enabling rule as the automatic command: bank tax card mode and not ISTDQY.
            return m_Tax.TaxMode == CTaxCardMode.BankTaxCard && !m_Tax.QYLX.ISTDQY;
        }
    }
}
