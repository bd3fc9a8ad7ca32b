/*
 * Four query entry points share one flow: each reads the card status through CheckCardStatus,
 * stores it in the shared resultCode field, maps it to a result code and message, and returns both
 * the built XmlDocument and the numeric status. The four methods differ only in which document
 * builder they call, so a change to the status mapping must be repeated in all four to keep them
 * in step. A status of 0 also requires the configured taxpayerId to equal the card's tax code; on
 * a mismatch the status is overwritten with -3. Any exception becomes a "9999" document and a log
 * entry instead of propagating.
 */
using System;
using System.Xml;
using System.IO; //大文件的操作
using System.IO.Compression; //gz压缩会用到
using System.Data.SQLite; //用到的插件
using System.Diagnostics; //获得系统进程和应用程序
using Alritec.FTaxBase;  //基础类
using Alritec.Framework.Plugin.Core; //平台服务
using Alritec.Framework.MainForm;//发票管理主窗口

using System.Collections; //ArrayList


using log4net;



namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {

        #region 查询实现
        /// <summary>
        /// Returns the card status from CheckCardStatus, or -3 after a taxpayer mismatch, with a
        /// document built by BuildBuyerDocument in docOut.
        /// </summary>
        public int ConnectKPQuery(out XmlDocument docOut)
        {
            int nResult;
            // The out parameter is assigned first so that it has a value on every exit path, even
            // though each branch below replaces it.
            docOut = new XmlDocument();
            try
            {
                // The status goes into the shared field rather than a local, so the value returned
                // at the end is whatever this field holds at that point.
                resultCode = CheckCardStatus();
                switch (resultCode)
                {
                    case 0:
                        // Status 0 alone is not enough: taxpayerId must be non-empty and equal
                        // GetTaxCode(taxCard) by an exact, case-sensitive comparison, so an empty
                        // configured ID always takes the else branch.
                        if (!string.IsNullOrEmpty(taxpayerId) && string.Equals(taxpayerId, GetTaxCode(taxCard)))
                        {
                            docOut = BuildBuyerDocument("0000", "调用成功");
                        }
                        else
                        {
                            //当前税号与报送数据信息中销售方税号不一致
                            resultCode = -3;
                            // The returned status becomes -3, while the document reports "0002",
                            // the same code used for the unauthorized-card statuses.
                            docOut = BuildBuyerDocument("0002", "识别卡未授权");
                        }
                        break;
                    // Status 3 is reported as success without the taxpayer-ID comparison that
                    // status 0 gets.
                    case 3:
                        docOut = BuildBuyerDocument("0000", "调用成功");
                        break;
                    // Statuses 4, 5 and 7 all yield "0002" (card not authorized), and 8 yields
                    // "0001" (card insertion into the reader failed).
                    case 4:
                        docOut = BuildBuyerDocument("0002", "识别卡未授权");
                        break;
                    case 8:
                        docOut = BuildBuyerDocument("0001", "识别卡插入读卡器失败");
                        break;
                    case 7:
                        docOut = BuildBuyerDocument("0002", "识别卡未授权");
                        break;
                    case 5:
                        docOut = BuildBuyerDocument("0002", "识别卡未授权");
                        break;
                    // Status 99 gets the "system busy" message as is. Any other status falls to
                    // the default, which appends the number: status 12 gives a message ending in
                    // "12", and 12 is also returned.
                    case 99:
                       docOut = BuildBuyerDocument("0005", "系统繁忙,请稍后再试");
                        break;
                    default:
                        docOut = BuildBuyerDocument("0005", "系统繁忙,请稍后再试" + resultCode);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The message carries the exception text after the fixed prefix. If
                // CheckCardStatus itself threw, resultCode was not assigned during this call.
                docOut = BuildBuyerDocument("9999", "接口调用失败！" + ex.Message);
                logger.Error("发票下载查询ConnectKPQuery异常：" + ex.Message);
                resultCode = -1;
            }

            // On the exception path the returned value is -1, and the "9999" code in docOut is
            // what marks that case.
            nResult = resultCode;

            return nResult;
        }

        /// <summary>
        /// Same flow as ConnectKPQuery, but every document is built by BuildSellerDocument.
        /// </summary>
        public int ConnectZTCXQuery(out XmlDocument docOut)
        {
            int nResult;
            docOut = new XmlDocument();
            try
            {
                resultCode = CheckCardStatus();
                switch (resultCode)
                {
                    case 0:
                        if (!string.IsNullOrEmpty(taxpayerId) && string.Equals(taxpayerId, GetTaxCode(taxCard)))
                        {
                            docOut = BuildSellerDocument("0000", "调用成功");
                        }
                        else
                        {
                            //当前税号与报送数据信息中销售方税号不一致
                            resultCode = -3;
                            // Here too a mismatch returns -3 together with the "0002" document.
                            docOut = BuildSellerDocument("0002", "识别卡未授权");
                        }
                        break;
                    case 3:
                        docOut = BuildSellerDocument("0000", "调用成功");
                        break;
                    case 4:
                        docOut = BuildSellerDocument("0002", "识别卡未授权");
                        break;
                    case 8:
                        docOut = BuildSellerDocument("0001", "识别卡插入读卡器失败");
                        break;
                    case 7:
                        docOut = BuildSellerDocument("0002", "识别卡未授权");
                        break;
                    case 5:
                        docOut = BuildSellerDocument("0002", "识别卡未授权");
                        break;
                    case 99:
                        docOut = BuildSellerDocument("0005", "系统繁忙,请稍后再试");
                        break;
                    default:
                        docOut = BuildSellerDocument("0005", "系统繁忙,请稍后再试" + resultCode);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Caught exceptions are logged with the ConnectKPQuery label, so this method's log
                // entries carry that name.
                docOut = BuildSellerDocument("9999", "接口调用失败！" + ex.Message);
                logger.Error("发票下载查询ConnectKPQuery异常：" + ex.Message);
                resultCode = -1;
            }

            nResult = resultCode;

            return nResult;
        }

        /// <summary>
        /// Same flow again, but every document is built by CreateXmlDocumentChecked.
        /// </summary>
        public int ConnectKCCXQuery(out XmlDocument docOut)
        {
            int nResult;
            docOut = new XmlDocument();
            try
            {
                resultCode = CheckCardStatus();
                switch (resultCode)
                {
                    case 0:
                        // Only status 0 is checked against the configured taxpayer ID; status 3
                        // below skips that check.
                        if (!string.IsNullOrEmpty(taxpayerId) && string.Equals(taxpayerId, GetTaxCode(taxCard)))
                        {
                            docOut = CreateXmlDocumentChecked("0000", "调用成功");
                        }
                        else
                        {
                            //当前税号与报送数据信息中销售方税号不一致
                            resultCode = -3;
                            docOut = CreateXmlDocumentChecked("0002", "识别卡未授权");
                        }
                        break;
                    case 3:
                        docOut = CreateXmlDocumentChecked("0000", "调用成功");
                        break;
                    case 4:
                        docOut = CreateXmlDocumentChecked("0002", "识别卡未授权");
                        break;
                    case 8:
                        docOut = CreateXmlDocumentChecked("0001", "识别卡插入读卡器失败");
                        break;
                    case 7:
                        docOut = CreateXmlDocumentChecked("0002", "识别卡未授权");
                        break;
                    case 5:
                        docOut = CreateXmlDocumentChecked("0002", "识别卡未授权");
                        break;
                    case 99:
                        docOut = CreateXmlDocumentChecked("0005", "系统繁忙,请稍后再试");
                        break;
                    default:
                        // For example, status -1 yields "0005" with a message ending in "-1", and
                        // -1 is returned.
                        docOut = CreateXmlDocumentChecked("0005", "系统繁忙,请稍后再试" + resultCode);
                        break;
                }
            }
            catch (Exception ex)
            {
                docOut = CreateXmlDocumentChecked("9999", "接口调用失败！" + ex.Message);
                logger.Error("发票下载查询ConnectKPQuery异常：" + ex.Message);
                resultCode = -1;
            }

            nResult = resultCode;

            return nResult;
        }

        /// <summary>
        /// Same flow once more, with documents built by CreateXmlDocumentAlt.
        /// </summary>
        public int ConnectWLGPQuery(out XmlDocument docOut) 
        {
            int nResult;
            docOut = new XmlDocument();
            try
            {
                // As in the other queries, every status other than 0, 3, 4, 5, 7, 8 and 99 maps to
                // "0005".
                resultCode = CheckCardStatus();
                switch (resultCode)
                {
                    case 0:
                        if (!string.IsNullOrEmpty(taxpayerId) && string.Equals(taxpayerId, GetTaxCode(taxCard)))
                        {
                            docOut = CreateXmlDocumentAlt("0000", "调用成功");
                        }
                        else
                        {
                            //当前税号与报送数据信息中销售方税号不一致
                            resultCode = -3;
                            docOut = CreateXmlDocumentAlt("0002", "识别卡未授权");
                        }
                        break;
                    case 3:
                        docOut = CreateXmlDocumentAlt("0000", "调用成功");
                        break;
                    case 4:
                        docOut = CreateXmlDocumentAlt("0002", "识别卡未授权");
                        break;
                    case 8:
                        docOut = CreateXmlDocumentAlt("0001", "识别卡插入读卡器失败");
                        break;
                    case 7:
                        docOut = CreateXmlDocumentAlt("0002", "识别卡未授权");
                        break;
                    case 5:
                        docOut = CreateXmlDocumentAlt("0002", "识别卡未授权");
                        break;
                    case 99:
                        docOut = CreateXmlDocumentAlt("0005", "系统繁忙,请稍后再试");
                        break;
                    default:
                        docOut = CreateXmlDocumentAlt("0005", "系统繁忙,请稍后再试" + resultCode);
                        break;
                }
            }
            catch (Exception ex)
            {
                docOut = CreateXmlDocumentAlt("9999", "接口调用失败！" + ex.Message);
                logger.Error("发票下载查询ConnectKPQuery异常：" + ex.Message);
                resultCode = -1;
            }

            // Returns the value the field holds after the switch: the card status, or -3 after a
            // taxpayer mismatch.
            nResult = resultCode;

            return nResult;
        }
        #endregion
    }       
}
