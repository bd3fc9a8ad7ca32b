/*
 * Keeps the tax device's details in the shared ClsPublic.Global_Tax_Card and works the device
 * through a card service picked by its card type. InitTaxCard checks and stores the details,
 * unlocks a UKEY device first, then initialises the device. It then starts the upload thread once
 * and returns the issue query result. QueryInvDetail reads the tax number, card number and
 * passwords from that shared card, so it depends on InitTaxCard having filled them. SubmitData
 * signs the card fields together with the serial and invoice data, sends them to strMainUrl as
 * query parameters and turns the reply into 0 or -1.
 */
namespace misalia
{
    using System;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Security.Permissions;
    using log4net;
    using misalia.Card.Bean;
    using misalia.Card;
    using misalia.Util;

    public partial class FrmMain : Form
    {
        /// <summary>
        /// Returns 0 on success and -1 when the reply is empty, the status is not "0000", or
        /// anything throws. Failures are only logged, never rethrown to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int SubmitData(string slxlh, string fpxx, string fpzs)
        {
            try
            {
                // The signed string joins tax number, card number, card type, slxlh and fpxx with
                // no separators. fpzs goes into the URL but not into the signed string, so the
                // receiver must rebuild this exact order to check the sign.
                StringBuilder signSource = new StringBuilder();
                signSource.Append(ClsPublic.Global_Tax_Card.Nsrsbh);
                signSource.Append(ClsPublic.Global_Tax_Card.Sbbh);
                signSource.Append(ClsPublic.Global_Tax_Card.Sblx);
                signSource.Append(slxlh);
                signSource.Append(fpxx);
                string sign = SignUtil.Sign("SIGN_KEY_PLACEHOLDER", "SIGN_SECRET_PLACEHOLDER", signSource.ToString(), "SIGN_SALT_PLACEHOLDER");
                StringBuilder urlStr = new StringBuilder();
                // Values are escaped for the query, so the server reads back the same fields that
                // were signed, plus fpzsbh and the sign itself.
                urlStr.Append(strMainUrl);
                urlStr.Append("&orgCode=");
                urlStr.Append(Uri.EscapeDataString(ClsPublic.Global_Tax_Card.Nsrsbh));
                urlStr.Append("&payCode=");
                urlStr.Append(Uri.EscapeDataString(ClsPublic.Global_Tax_Card.Sbbh));
                urlStr.Append("&bankCode=");
                urlStr.Append(Uri.EscapeDataString(ClsPublic.Global_Tax_Card.Sblx));
                urlStr.Append("&slxlh=");
                urlStr.Append(Uri.EscapeDataString(slxlh));
                urlStr.Append("&data=");
                urlStr.Append(Uri.EscapeDataString(fpxx));
                urlStr.Append("&fpzsbh=");
                urlStr.Append(Uri.EscapeDataString(fpzs));
                urlStr.Append("&sign=");
                urlStr.Append(sign);

                string res = HttpUtil.HttpPost(urlStr.ToString(), "");
                // An empty reply counts as failure before any parsing is tried.
                if (isNull(res))
                {
                    return (-1);
                }
                ClsResult result = new ClsResult();
                // If the reply cannot be turned into a ClsResult, result stays null, the status
                // check is skipped and the method still returns 0.
                try
                {
                    result = ClsJsonTools.JsonToClsResult(res);
                }
                catch (Exception)
                {
                    result = null;
                }
                if (result != null)
                {
                    string status = result.Code;
                    log.Info("上报状态：" + status);
                    // Only the exact status "0000" is treated as accepted; any other status
                    // returns -1.
                    if (!status.Equals("0000"))
                    {
                        return (-1);
                    }
                }
                return (0);
            }
            catch (Exception e)
            {
                log.Error("上传失败：" + ClsPublic.FormatException(e));
                return (-1);
            }
        }

        /// <summary>
        /// 初始化企业税控开票设备
        /// </summary>
        /// <param name="nsrsbh">企业纳税人识别号</param>
        /// <param name="nsrmc">企业纳税人名称</param>
        /// <param name="sbbh">企业税控设备编号：金税盘或税控盘的编号[里面有公司相关的名称、税号等]</param>
        /// <param name="sblx">企业税控设备类型</param>
        /// <param name="sbmm">企业税控设备密码（初始密码：报税盘的锁死码/UKEY托管口令（默认88888888））</param>
        /// <param name="zsmm">执法端口令</param>
        /// <param name="zcm">存储码（启用自动上报时必须传入）</param>
        /// <param name="svrIp">上报ip（自动上送剩余发票数时调用）</param>
        /// <param name="svrPort">上报端口（自动上送剩余发票数时调用）</param>
        /// <returns>
        /// status(成功时返回值是success/失败时返回值是failure)
        /// message(后台报错信息)
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string InitTaxCard(string nsrsbh, string nsrmc, string sbbh, string sblx, string sbmm, string zsmm, string zcm, string svrIp, string svrPort)
        {
            // suc holds the value ParseResult returns, where 0 means the reply string was parsed.
            // rst is what the method returns, so it stays empty if an exception occurs before the
            // final query.
            int suc = -1;
            string param;
            ClsBaseResult baseResult;
            ClsStatusResult statusResult;
            string rst = "";
            try
            {
                //埋点记录
                StringBuilder flag = new StringBuilder();
                flag.Append("sign:").Append(nsrsbh).Append("-");
                flag.Append("nsrmc:").Append(nsrmc).Append("-");
                flag.Append("sbbh:").Append(sbbh).Append("-");
                flag.Append("sblx:").Append(sblx).Append("-");
                // The two passwords are masked in the log line, which shows only whether each one
                // was given.
                flag.Append("sbmm:").Append(isNull(sbmm) ? "" : "******").Append("-");
                flag.Append("zsmm:").Append(isNull(zsmm) ? "" : "******").Append("-");
                flag.Append("svrIp:").Append(svrIp).Append("-");
                flag.Append("svrPort:").Append(svrPort);
                log.Info(flag.ToString());

                // The checks run in this order and the first missing field decides the message.
                // nsrmc, zcm, svrIp and svrPort may be empty.
                if (isNull(nsrsbh))
                {
                    return ClsResultUtil.BuildInitTaxCardFailureXml("failure", "纳税人识别号为空");
                }
                else if (isNull(sbbh))
                {
                    return ClsResultUtil.BuildInitTaxCardFailureXml("failure", "设备编号为空");
                }
                else if (isNull(sblx))
                {
                    return ClsResultUtil.BuildInitTaxCardFailureXml("failure", "税控盘类型为空");
                }
                else if (isNull(sbmm))
                {
                    return ClsResultUtil.BuildInitTaxCardFailureXml("failure", "报税盘密码为空");
                }
                else if (isNull(zsmm))
                {
                    return ClsResultUtil.BuildInitTaxCardFailureXml("failure", "UKEY口令为空");
                }

                // These fields are written to the shared card before the device is touched, so
                // they stay set even if unlocking or initialising fails later.
                ClsPublic.Global_Tax_Card.Nsrsbh = nsrsbh;
                ClsPublic.Global_Tax_Card.Nsrmc = nsrmc;
                ClsPublic.Global_Tax_Card.Sbbh = sbbh;
                ClsPublic.Global_Tax_Card.Sblx = sblx;
                ClsPublic.Global_Tax_Card.Sbmm = sbmm;
                ClsPublic.Global_Tax_Card.Zsmm = zsmm;
                ClsPublic.Global_Tax_Card.Zcm = zcm;
                ClsPublic.Global_Tax_Card.SvrIp = svrIp;
                ClsPublic.Global_Tax_Card.SvrPort = svrPort;

                // The service is built once, from the card type seen on the first call, and then
                // kept. A later call with a different sblx reuses the existing service.
                if (cardService == null)
                {
                    cardService = TaxCardServiceFactory.GetTaxCardService(ClsPublic.Global_Tax_Card.Sblx);
                }
                suc = -1;

                // Only the UKEY type ("25") is unlocked first, with a parameter built from zcm. The
                // unlock counts as failed unless the reply parses and its code is "0000".
                if (ClsPublic.Global_Tax_Card.Sblx.Equals("25"))
                {
                    param = ClsReqBuildUtil.BuildImportLicenceXml(ClsPublic.Global_Tax_Card.Zcm);
                    rst = cardService.Aqmdr(param);
                    baseResult = new ClsBaseResult();
                    suc = ClsResultParser.ParseUploadResult(rst, baseResult);
                    if (suc != 0 || !baseResult.ReturnCode.Equals("0000"))
                    {
                        return ClsResultUtil.BuildInitTaxCardFailureXml("failure", "UKEY解锁失败");
                    }
                }

                rst = cardService.Sbztcx(nsrsbh, sbbh, sbmm, zsmm, "");
                statusResult = new ClsStatusResult();
                suc = ClsResultParser.ParseUploadResult(rst, statusResult);
                if (suc != 0)
                {
                    return ClsResultUtil.BuildInitTaxCardFailureXml("failure", "初始化失败 参数Json串为空");
                }
                // A code that is not numeric makes Convert.ToInt32 throw. That lands in the catch
                // block, and the method returns the empty rst.
                if (Convert.ToInt32(statusResult.ReturnCode) != 0)
                {
                    return ClsResultUtil.BuildInitTaxCardFailureXml("failure", "调用税控器接口初始化失败");
                }

                // The flag keeps one upload thread across repeated initialisations. Nothing here
                // resets it, so later calls skip starting the thread.
                if (!uploadInvStartFlag)
                {
                    uploadInvStartFlag = true;
                    log.Info("启动发票上传线程");
                    uploadInvThread = new Thread(new ThreadStart(BeginUploadTask));
                    uploadInvThread.Start();
                }
                // On success the caller gets this query result, not a success/failure pair from
                // ClsResultUtil.
                rst = QueryIssueResult();
                log.Info("初始化结果：" + rst);
            }
            catch (Exception e)
            {
                log.Error("初始化失败：" + ClsPublic.FormatException(e));
            }
            return rst;
        }

        /// <summary>
        /// 查询发票明细信息（源接口）
        /// </summary>
        /// <param name="fpdm">发票代码</param>
        /// <param name="fphm">发票号码</param>
        /// <returns>json格式的从开票机获取到的发票信息/出错原因</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string QueryInvDetail(string fpdm, string fphm)
        {
            string rsp = null;
            log.Debug("【查询发票明细】发票代码:" + fpdm + "-发票号码:" + fphm);
            if (isNull(fpdm))
            {
                return ClsResultUtil.BuildQueryInvDetailFailureXml("failure", "发票代码为空");
            }
            else if (isNull(fphm))
            {
                return ClsResultUtil.BuildQueryInvDetailFailureXml("failure", "发票号码为空");
            }
            // This is the same lazy creation as in InitTaxCard. Without a prior InitTaxCard, the
            // card type is whatever the shared card already holds.
            if (cardService == null)
            {
                cardService = TaxCardServiceFactory.GetTaxCardService(ClsPublic.Global_Tax_Card.Sblx);
            }
            // The device reply is returned unchanged. With no try block here, any exception from
            // the service reaches the caller.
            rsp = cardService.Fpcx(ClsPublic.Global_Tax_Card.Nsrsbh, ClsPublic.Global_Tax_Card.Sbbh, ClsPublic.Global_Tax_Card.Sbmm, ClsPublic.Global_Tax_Card.Zsmm, fpdm, fphm);
            log.Debug("【查询发票明细】依据主键查发票明细结果串==" + rsp);
            return rsp;
        }
    }
}
