/*
 * Returns unused blank invoice volumes from the tax card and reports the outcome as XML. The
 * service first checks that param[0] is one of four accepted Element quantity constants. It then
 * asks the card for a pending local volume and returns it through AllocateCommon.ReturnOneVolume.
 * Unless that volume matches the one given in param[1] to param[3], it also returns the volume of
 * the sub-machine numbered in param[4]. Every volume returned without error is kept in listsub and
 * later written as an issueditem element beside the return code.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Framework.Plugin.Core;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl
{
    /// <summary>
    /// 剩余发票退回
    /// </summary>
    public sealed class ReturnExcuteService : AbstractService
    {
        private ILog logger
            = LogUtil.GetLogger<ReturnExcuteService>();

        /// <summary>
        /// Entry point called by the framework; param must hold at least five entries, read in
        /// order as the quantity element, type code, start number, count and machine number.
        /// </summary>
        protected override object[] doService(object[] param)
        {
            return makeRetInvMessage(param);
        }

        /// <summary>
        /// 执行剩余发票退回
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private object[] makeRetInvMessage(object[] param)
        {
            //填入退还数据
            TaxCard taxCard = TaxCardFactory.CreateTaxCard();

            // listsub and listsubMachine grow together, one entry per volume returned without
            // error, so index i in both refers to the same volume; only listsub reaches the XML.
            List<InvVolumeApp> listsub = new List<InvVolumeApp>();
            List<int> listsubMachine = new List<int>();
            // isException marks bad input, AppFlag tells whether every card step so far succeeded,
            // and errFlag whether a failure carries a card error code that MessageManager can
            // describe; together they choose the ReturnCode text.
            bool isException = false;
            bool AppFlag = true;
            bool errFlag = false;

            string strErrMsg = string.Empty;

            //取出归属发票总份数部分退回信息
            string elements = param[0].ToString();
            // Any other value stops the work here: no card call is made, and the reply carries
            // MSG_LOCK_INVOICE_ERROR with ErrTypeInvQty.
            if (!elements.Equals(Element.MSG_ONE_HUNDRED)
                && !elements.Equals(Element.MSG_ONE_THOUSAND)
                && !elements.Equals(Element.MSG_TEN_THOUSAND)
                && !elements.Equals(Element.MSG_ZERO_THOUSAND))
            {
                isException = true;
                strErrMsg = Element.ErrTypeInvQty;
            }

            //外层
            if (!isException)
            {
                // The card reports each call's outcome through RetCode and ErrCode, so these are
                // read straight after the call, before another card call replaces them.
                UnlockInvoice sub_unlock = taxCard.NRetInvGetSubUnlocks();
                if (taxCard.RetCode != 0)
                {
                    AppFlag = false;
                    errFlag = true;
                    strErrMsg = taxCard.ErrCode;
                }
                else
                {
                    // An empty buffer means there is no local volume to hand back; the sub_lock
                    // values then keep their defaults, and because an eight-digit string never
                    // equals an empty one, the match test below fails and the sub-machine step
                    // still runs.
                    bool sub_lock_bufferLength
                        = InvoiceHelper.IsNullOrEmpty(sub_unlock.Buffer);
                    string sub_lock_Number = "";
                    string sub_lock_TypeCode = "";
                    uint sub_lock_Number1 = 0;
                    //判断本机部分退回发票信息长度是否大于1
                    if (!sub_lock_bufferLength)
                    {
                        /**
                         * 将数据加入list集合
                         */
                        sub_lock_Number
                            = sub_unlock.Number.PadLeft(8, '0');
                        sub_lock_TypeCode = sub_unlock.TypeCode;
                        // Last invoice number of the volume, for example Number 123 and Count 50
                        // give 123 + 50 - 1 = 172.
                        sub_lock_Number1
                            = Convert.ToUInt32(sub_unlock.Number) +
                            Convert.ToUInt32(sub_unlock.Count) - 1;

                        InvVolumeApp invVolumeApp_temp
                            = new InvVolumeApp();

                        // ReturnOneVolume sets errFlag and strErrMsg through out parameters,
                        // overwriting earlier values; if it fails, AppFlag stays false and the
                        // sub-machine step is skipped.
                        AppFlag
                            = AllocateCommon.ReturnOneVolume(sub_unlock, 
                                                             out errFlag, 
                                                             out strErrMsg);
                        
                        if (AppFlag)
                        {
                            // 增加发票种类
                            invVolumeApp_temp.InvType
                                = Convert.ToByte(sub_unlock.Kind);
                            invVolumeApp_temp.TypeCode = sub_lock_TypeCode;
                            // HeadCode keeps the number without zero padding, so "00000123" is
                            // later written as 123; Convert.ToUInt16 throws OverflowException for
                            // a count above 65535, and nothing here catches it.
                            invVolumeApp_temp.HeadCode
                                = Convert.ToUInt32(sub_unlock.Number);
                            invVolumeApp_temp.Number
                                = Convert.ToUInt16(sub_unlock.Count);
                            listsub.Add(invVolumeApp_temp);
                            listsubMachine.Add(sub_unlock.Machine);
                        }
                    }

                    bool is_qufen=false;
                    // True when the volume just found is exactly the one given in param[1] to
                    // param[3], with matching type code, padded start and last number; in the
                    // example above, param[2] 123 and param[3] 50 give "00000123" and 172, both
                    // equal, so no sub-machine volume is fetched.
                    if (Convert.ToInt32(param[2].ToString()).ToString("00000000") == sub_lock_Number &&
                        sub_lock_TypeCode.Equals(param[1].ToString()) &&
                        Convert.ToInt32(param[2]) + Convert.ToInt32(param[3]) - 1 == sub_lock_Number1)
                    {
                        is_qufen = true;
                    }
                    
                    // Runs when the local step succeeded or found nothing; a local volume already
                    // in listsub stays there even if this step fails, so the reply can carry a
                    // failure code together with items.
                    if (AppFlag && (!is_qufen))
                    {
                        InvVolumeApp invVolumeApp_temp
                                = new InvVolumeApp();

                        // param[4] must parse as an int, or Convert.ToInt32 throws before the card
                        // is asked for that sub-machine's volume.
                        int machineNO = Convert.ToInt32(param[4].ToString());
                        UnlockInvoice lockLtem
                            = taxCard.NRetInvSubMachineReturnInvVol(machineNO);

                        if (taxCard.RetCode != 0)
                        {
                            AppFlag = false;
                            errFlag = true;
                            strErrMsg = taxCard.ErrCode;
                        }
                        else
                        {
                            AppFlag = AllocateCommon.ReturnOneVolume(lockLtem, 
                                                                     out errFlag, 
                                                                     out strErrMsg);

                            //没有异常
                            if (AppFlag)
                            {
                                // 增加发票种类
                                invVolumeApp_temp.InvType = Convert.ToByte(lockLtem.Kind);
                                invVolumeApp_temp.TypeCode = lockLtem.TypeCode;
                                invVolumeApp_temp.HeadCode = Convert.ToUInt32(lockLtem.Number);
                                invVolumeApp_temp.Number = Convert.ToUInt16(lockLtem.Count);
                                listsub.Add(invVolumeApp_temp);
                                listsubMachine.Add(lockLtem.Machine);
                            }
                        }
                    }
                }
            }

            //到此真正读卡完毕
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            // The reply uses the same doc1, newsign, ReturnCode and ReturnCodeDescribe layout that
            // ReclaimQueryService builds when sending fails.
            xmldecl = xmlDoc.CreateXmlDeclaration(Element.decl_Version,
                                                  Element.decl_Encoding,
                                                  null);
            xmlDoc.PreserveWhitespace = false;

            xmlDoc.AppendChild(xmldecl);
            //doc1
            XmlElement doc1 = xmlDoc.CreateElement(Element.doc1);
            xmlDoc.AppendChild(doc1);

            XmlElement newsign = xmlDoc.CreateElement(Element.newsign);
            doc1.AppendChild(newsign);

            XmlElement ReturnCode = xmlDoc.CreateElement(Element.ReturnCode);
            XmlElement ReturnCodeDescribe = xmlDoc.CreateElement(Element.ReturnCodeDescribe);
            // Input errors come first, then success with returnCode_Zero and an empty description;
            // a failure with errFlag set uses strErrMsg as the code and looks up its text, and any
            // other failure reports MSG_LOCK_INVOICE_ERROR with strErrMsg as its text.
            if (isException)
            {
                ReturnCode.InnerText = Element.MSG_LOCK_INVOICE_ERROR;
                ReturnCodeDescribe.InnerText = strErrMsg;
            }
            else
            {
                if (AppFlag)
                {
                    ReturnCode.InnerText = ReturnCode.InnerText = Element.returnCode_Zero;
                    ReturnCodeDescribe.InnerText = string.Empty;
                }
                else
                {
                    if (errFlag)
                    {
                        ReturnCode.InnerText = strErrMsg;
                        ReturnCodeDescribe.InnerText = MessageManager.GetMessageInfo(strErrMsg);
                    }
                    else
                    {
                        ReturnCode.InnerText = Element.MSG_LOCK_INVOICE_ERROR;
                        ReturnCodeDescribe.InnerText = strErrMsg;
                    }
                }
            }
            newsign.AppendChild(ReturnCode);
            newsign.AppendChild(ReturnCodeDescribe);

            if (listsub.Count > 0)
            {
                // One issueditem per returned volume, the local volume before the sub-machine one,
                // each holding kind, type code, start number and count.
                for (int i = 0; i < listsub.Count; i++)
                {
                    XmlElement issueditem = xmlDoc.CreateElement(Element.issueditem);
                    newsign.AppendChild(issueditem);

                    XmlElement fplx_Dm = xmlDoc.CreateElement(Element.fplx_Dm);
                    fplx_Dm.InnerText = listsub[i].InvType.ToString();
                    issueditem.AppendChild(fplx_Dm);

                    XmlElement Fpdm = xmlDoc.CreateElement(Element.Fpdm);
                    Fpdm.InnerText = listsub[i].TypeCode;
                    issueditem.AppendChild(Fpdm);

                    XmlElement Qshm = xmlDoc.CreateElement(Element.Qshm);
                    Qshm.InnerText = listsub[i].HeadCode.ToString();
                    issueditem.AppendChild(Qshm);

                    XmlElement Fpfs = xmlDoc.CreateElement(Element.Fpfs);
                    Fpfs.InnerText = listsub[i].Number.ToString();
                    issueditem.AppendChild(Fpfs);

                }
            }

            xmlDoc.PreserveWhitespace = true;
            // The whole document is serialized to one string in the only slot of the returned
            // array.
            return new object[] { xmlDoc.InnerXml };
        }
    }
}
