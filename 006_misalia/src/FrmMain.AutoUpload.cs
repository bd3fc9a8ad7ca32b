/*
 * Logs the user out back to the login window, opens a link through explorer.exe, and drives the
 * periodic invoice upload. BeginUploadTask loops while uploadInvRunningFlag is set, counting 200
 * ms ticks and calling AutoUploadInv. AutoUploadInv builds the request and picks a path by card
 * type. Each path uploads through cardService, parses the reply with ClsResultParser, queries the
 * result and hands it to SubmitData, and Delay pauses 15 seconds between retries. Clearing
 * uploadInvRunningFlag ends the loop and makes Delay return -1, which abandons any retry in
 * progress. When IsNeedSuspend is set, each card service call first blocks on autoEvent.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Diagnostics;
using log4net;
using misalia.Card;
using misalia.Util;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using System.Threading;

namespace misalia
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Clears the state flags and stops the MQ consumer before showing the login form and
        /// closing this window. Any exception is only logged, so the steps after the failing one
        /// are skipped and the window may stay open.
        /// </summary>
        public void LogoutByBS()
        {
            try
            {
                zxhqhFlag = false;
                zxFlag = true;
                isRunFlag = false;
                log.Info("用户注销登录");

                //停止MQ客户端
                if (consumer != null)
                {
                    consumer.Stop();
                }

                Program.frmLogin.Visible = true;
                this.Hide();
                this.Close();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only input does nothing. Otherwise the trimmed text is passed
        /// to explorer.exe as its only argument, and the shell decides how to open it.
        /// </summary>
        public void OpenUrl(string strUrl)
        {
            if (strUrl == null)
                return;

            if (strUrl.Trim().Length != 0)
            {
                Process.Start("explorer.exe", strUrl.Trim());
            }
        }

        private void BeginUploadTask()
        {
            try
            {
                log.Info("开启自动上传任务");

                // Each pass sleeps 200 ms, so starting at 1500 leaves 1500 passes (300 s) before
                // the first upload at 3000. After that the counter restarts from 0, giving 3000
                // passes (600 s) plus the upload's own run time between uploads.
                int sleepCount = 1500;          //首次5分钟后上传，之后每10分钟上传一次

                while (uploadInvRunningFlag)
                {
                    //自动上传功能
                    if (sleepCount == 3000)
                    {
                        sleepCount = 0;
                        log.Debug("开始自动上传发票，时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        AutoUploadInv();
                    }

                    // Checked again so that a stop requested during an upload ends the loop
                    // without one more sleep.
                    if (uploadInvRunningFlag)
                    {
                        Thread.Sleep(200);
                    }
                    sleepCount++;
                }
                //自动上传任务结束
                log.Info("自动上传任务开启");
            }
            catch (Exception ex)
            {
                log.Error("自动上传任务失败，" + ex.Message);
            }
        }

        private void AutoUploadInv()
        {
            string strRet = "";
            try
            {
                Application.DoEvents();

                // Nothing happens unless uploadInvStartFlag is set and the card type is "15" or
                // "25". The request XML from BuildUploadInvReqXml, built with an empty last
                // argument, is passed to the chosen path.
                if (uploadInvStartFlag)
                {
                    if (ClsPublic.Global_Tax_Card.Sblx == "15" || ClsPublic.Global_Tax_Card.Sblx == "25")
                    {
                        strRet = ClsUploadUtil.BuildUploadInvReqXml(ClsPublic.Global_Tax_Card.Nsrsbh, ClsPublic.Global_Tax_Card.Sbbh, ClsPublic.Global_Tax_Card.Sbmm, ClsPublic.Global_Tax_Card.Zsmm, ClsPublic.Global_Tax_Card.SvrIp, ClsPublic.Global_Tax_Card.SvrPort, "");

                        // cardService is created from the card type seen on the first run and
                        // reused on every later run, even if Global_Tax_Card.Sblx changes
                        // afterwards.
                        if (cardService == null)
                        {
                            cardService = TaxCardServiceFactory.GetTaxCardService(ClsPublic.Global_Tax_Card.Sblx);
                        }

                        if (ClsPublic.Global_Tax_Card.Sblx == "15")
                        {
                            AutoUploadAlritecInv(strRet);
                        }
                        else if (ClsPublic.Global_Tax_Card.Sblx == "25")
                        {
                            AutoUploadNisecInv(strRet);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("自动上传发票失败, " + ex.Message);
            }
        }

        private void AutoUploadAlritecInv(string xml)
        {
            string strRet = "";

            try
            {
                int ret = 0;
                int i = 0;
                int iRet = -1;
                string splitOutputStr = "";
                // Runs at most two passes: the test succeeds for i equal to 0 and 1, and fails at
                // 2.
                while (i++ < 2)
                {
                    // When IsNeedSuspend is set, the upload below waits until autoEvent is
                    // signalled.
                    if (IsNeedSuspend)
                    {
                        autoEvent.WaitOne();           //主线程等待订阅线程挂起
                    }

                    strRet = cardService.Fpsc(ClsPublic.Global_Tax_Card.Nsrsbh, ClsPublic.Global_Tax_Card.Sbbh, ClsPublic.Global_Tax_Card.Sbmm, ClsPublic.Global_Tax_Card.Zsmm, ClsPublic.Global_Tax_Card.SvrIp, ClsPublic.Global_Tax_Card.SvrPort, xml);
                    misalia.Card.Bean.ClsUploadResult pClsUploadResult = new Card.Bean.ClsUploadResult();
                    iRet = ClsResultParser.ParseUploadResult(strRet, pClsUploadResult);

                    // A reply that fails to parse ends the whole run, including any second pass.
                    // So does a RetCode other than "0000" or Data equal to "2".
                    if (iRet != 0)
                    {
                        log.Info("数据上传服务器错误1，" + strRet);
                        return;
                    }

                    log.Info("数据上传服务器，RetCode=" + pClsUploadResult.ReturnCode + "，上传状态：" + pClsUploadResult.Content);

                    if (pClsUploadResult.ReturnCode != "0000" || pClsUploadResult.Zs == "2")
                    {
                        log.Info("数据上传服务器返回");
                        return;
                    }

                    //解析发票数据
                    try
                    {
                        // Content is Base64, and the decoded bytes become the text parsed as the
                        // upload list. Any decode failure ends the run.
                        strRet = Encoding.GetEncoding("GBK").GetString(Convert.FromBase64String(pClsUploadResult.Content));
                    }
                    catch (Exception)
                    {
                        log.Error("服务器返回接口信息日志路径错误!");
                        return;
                    }

                    //解析数据
                    misalia.Card.Bean.ClsAlritecUpload pClsAlritecUpload = new Card.Bean.ClsAlritecUpload();
                    iRet = ClsResultParser.ParseAlritecUpload(strRet, pClsAlritecUpload);
                    if (iRet != 0 || pClsAlritecUpload.Code != "0000")
                    {
                        log.Info("解析发票数据失败, ");
                        return;
                    }

                    //提交发票数据给税控服务器
                    for (int index = 0; index < pClsAlritecUpload.Data.Succ.Count; index++)
                    {
                        // Each successful entry is queried on its own. A query that fails to parse
                        // or returns a code other than "0000" moves on to the next entry without a
                        // retry.
                        string invStr = pClsAlritecUpload.Data.Succ[index];

                        splitOutputStr = ClsUploadUtil.BuildGetUploadResultReqXml(ClsPublic.Global_Tax_Card.Nsrsbh, ClsPublic.Global_Tax_Card.Sbbh, ClsPublic.Global_Tax_Card.Sbmm, ClsPublic.Global_Tax_Card.Zsmm, ClsPublic.Global_Tax_Card.SvrIp, ClsPublic.Global_Tax_Card.SvrPort);

                        if (IsNeedSuspend)
                        {
                            autoEvent.WaitOne();           //主线程等待订阅线程挂起
                        }

                        strRet = cardService.Fpscjg(ClsPublic.Global_Tax_Card.Nsrsbh, ClsPublic.Global_Tax_Card.Sbbh, ClsPublic.Global_Tax_Card.Sbmm, ClsPublic.Global_Tax_Card.Zsmm, ClsPublic.Global_Tax_Card.SvrIp, ClsPublic.Global_Tax_Card.SvrPort, splitOutputStr);
                        pClsUploadResult = new Card.Bean.ClsUploadResult();
                        iRet = ClsResultParser.ParseUploadResult(strRet, pClsUploadResult);
                        if (iRet == 0)
                        {
                            log.Info("数据上传服务器，RetCode=" + pClsUploadResult.ReturnCode + "，上传状态：" + pClsUploadResult.Content);
                        }

                        if (iRet == 0 && pClsUploadResult.ReturnCode == "0000")
                        {
                            //解析数据
                            try
                            {
                                strRet = Encoding.GetEncoding("GBK").GetString(Convert.FromBase64String(pClsUploadResult.Content));
                            }
                            catch (Exception)
                            {
                                log.Error("服务器返回接口信息日志路径错误!");
                                return;
                            }

                            //解析数据
                            misalia.Card.Bean.ClsAlritecAccept pClsAlritecAccept = new Card.Bean.ClsAlritecAccept();
                            iRet = ClsResultParser.ParseAlritecAccept(strRet, pClsAlritecAccept);

                            if (iRet == 0)
                            {
                                // Only the first accepted entry is submitted, paired with the
                                // current upload entry.
                                if (pClsAlritecAccept.Data.Succ.Count > 0)
                                {
                                    // Makes up to three submit attempts. Each failure, including
                                    // the third, is followed by a 15 s Delay, and a stop request
                                    // seen during that wait ends the run.
                                    for (ret = 0; ret < 3; ret++)
                                    {
                                        iRet = SubmitData(invStr, pClsAlritecAccept.Data.Succ[0], "");

                                        if (iRet == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            if (-1 == Delay())
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("自动上传发票失败[" + ex.Message + "]," + strRet);
            }
        }

        private void AutoUploadNisecInv(string xml)
        {
            int ret;
            string queryStr;
            string invStr;
            string splitOutputStr;
            misalia.Card.Bean.ClsUploadResult pClsUploadResult;

            try
            {
                int tryNum = 0;
                // tryNum counts failed queries and then submit attempts, and it is not reset
                // between outer passes. tryNum1 limits the outer passes to three.
                int tryNum1 = 0;

                ret = -1;
                queryStr = "";
                invStr = "";
                splitOutputStr = "";
                pClsUploadResult = null;

                while (tryNum1++ < 3)
                {
                    while (true)
                    {
                        // Once tryNum reaches 3, the upload is skipped. ret still holds the last
                        // failure, so the check below fails and the pass ends.
                        if (tryNum < 3)
                        {
                            if (IsNeedSuspend)
                            {
                                autoEvent.WaitOne();           //主线程等待订阅线程挂起
                            }

                            invStr = cardService.Fpsc(ClsPublic.Global_Tax_Card.Nsrsbh, ClsPublic.Global_Tax_Card.Sbbh, ClsPublic.Global_Tax_Card.Sbmm, ClsPublic.Global_Tax_Card.Zsmm, ClsPublic.Global_Tax_Card.SvrIp, ClsPublic.Global_Tax_Card.SvrPort, xml);
                            log.Info("上传发票数据返回：" + invStr);

                            pClsUploadResult = new Card.Bean.ClsUploadResult();
                            ret = ClsResultParser.ParseUploadResult(invStr, pClsUploadResult);
                            if (ret != 0)
                            {
                                log.Info("解析上传结果失败");
                                return;
                            }

                            // RetCode "0000" with Data "2" ends the run without querying or
                            // submitting.
                            if (pClsUploadResult.ReturnCode == "0000" && pClsUploadResult.Zs == "2")
                            {
                                return;
                            }

                            // A reply other than "0000" waits 15 s and uploads again without
                            // raising tryNum. This retry only ends on success, a parse failure,
                            // Data "2", or a stop request seen by Delay.
                            if (pClsUploadResult.ReturnCode != "0000")
                            {
                                if (-1 == Delay())
                                {
                                    return;
                                }
                                continue;
                            }

                            // Data from the upload is kept as the payload for SubmitData and for
                            // the length test after the pass.
                            splitOutputStr = pClsUploadResult.Zs;
                            queryStr = ClsUploadUtil.BuildGetUploadResultReqXml(ClsPublic.Global_Tax_Card.Nsrsbh, ClsPublic.Global_Tax_Card.Sbbh, ClsPublic.Global_Tax_Card.Sbmm, ClsPublic.Global_Tax_Card.Zsmm, ClsPublic.Global_Tax_Card.SvrIp, ClsPublic.Global_Tax_Card.SvrPort);

                            if (IsNeedSuspend)
                            {
                                autoEvent.WaitOne();           //主线程等待订阅线程挂起
                            }

                            invStr = cardService.Fpscjg(ClsPublic.Global_Tax_Card.Nsrsbh, ClsPublic.Global_Tax_Card.Sbbh, ClsPublic.Global_Tax_Card.Sbmm, ClsPublic.Global_Tax_Card.Zsmm, ClsPublic.Global_Tax_Card.SvrIp, ClsPublic.Global_Tax_Card.SvrPort, queryStr);
                            log.Info("查询发票数据返回：" + invStr);

                            pClsUploadResult = new Card.Bean.ClsUploadResult();
                            ret = ClsResultParser.ParseUploadResult(invStr, pClsUploadResult);
                            // A failed query waits 15 s, counts toward tryNum and restarts with a
                            // fresh upload, so three failed queries end the pass.
                            if (ret != 0 || pClsUploadResult.ReturnCode != "0000")
                            {
                                if (-1 == Delay())
                                {
                                    return;
                                }
                                tryNum++;
                                continue;
                            }
                        }

                        if (ret == 0 && pClsUploadResult.ReturnCode == "0000")
                        {
                            // tryNum is reused here for up to three submit attempts, 15 s apart.
                            // If all three fail it is left at 3, so any later outer pass skips the
                            // upload and ends at once.
                            tryNum = 0;
                            while (tryNum < 3)
                            {
                                ret = SubmitData("", "", splitOutputStr);
                                if (ret == 0)
                                {
                                    break;
                                }

                                if (-1 == Delay())
                                {
                                    return;
                                }
                                tryNum++;
                            }
                        }
                        break;
                    }

                    // A Data string shorter than 30 characters ends the run after this pass.
                    // Otherwise passes repeat until tryNum1 reaches 3.
                    if (splitOutputStr.Length < 30)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("自动上传发票失败," + ex.Message);
            }
        }

        /// <summary>
        /// Waits up to 150 × 100 ms = 15 s, checking uploadInvRunningFlag every 100 ms. Returns -1
        /// as soon as the flag is cleared or an exception occurs, and 0 after the full wait.
        /// Callers treat -1 as a signal to abandon the whole upload run.
        /// </summary>
        private int Delay()
        {
            int ret = 0;

            try
            {
                for (int i = 0; i < 15 * 10; i++)
                {
                    if (!uploadInvRunningFlag)
                    {
                        ret = -1;
                        break;
                    }

                    Application.DoEvents();
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                log.Error("自动上传任务发生错误, " + ex.Message);
                ret = -1;
            }
            return ret;
        }
    }
}
