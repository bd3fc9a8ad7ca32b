/*
 * Late-binds to a COM component registered under the ProgID Stp and offers its operations as
 * methods that take strings and return XML strings. Every operation follows one path. If the debug
 * switch is on, it returns a reply built in memory. Otherwise it creates a fresh component
 * instance, packs the arguments into an object array, calls LzyhokStp1 by name (Aqmdr calls PQGH
 * instead) and reads the reply from the ZzMwName property through GetPropertyValue. Some methods
 * then rewrite the reply text, or parse it to fill in an element. An exception anywhere in that
 * sequence is logged and turned into an error reply with RTN_CODE E1001, so the only state shared
 * between calls is the two switches and the logger.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using misalia.Card;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace misalia.Card
{
    /// <summary>
    /// Implements ITaxCardService and keeps no component instance between calls. Each method opens
    /// its own COM instance, and this class enforces no order between operations.
    /// </summary>
    class AlritecTaxCardService : ITaxCardService
    {
        /// <summary>
        /// When true, every operation except Aqmdr returns a canned reply and never creates the
        /// component. It starts false and nothing in this class assigns it.
        /// </summary>
        private bool IsDebugEnabled = false;
        /// <summary>
        /// Read only inside the debug branches. True picks the canned failure reply; false picks
        /// the canned success reply, in which RTN_CODE is 0000 and every data element is empty.
        /// </summary>
        private bool IsTestException = false;
        /// <summary>
        /// Static log4net logger named after this class through reflection on the current method.
        /// Only the catch blocks of the operation methods write to it, always at Error level.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region 获取属性值
        /// <summary>
        /// Reads a public instance property by name, ignoring case. Both the property names of the
        /// runtime type of info and field are lowercased before comparing, so "ZzMwName" matches a
        /// property declared zzmwname or ZZMWNAME. field must be a string, or the cast throws
        /// InvalidCastException. If no property matches, First throws InvalidOperationException,
        /// which in every caller ends in its catch block. If several names differ only in case, the
        /// first one GetProperties yields wins.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public static object GetPropertyValue(object info, object field)
        {
            // A null target returns null at once; callers cast that to a null string without an
            // error.
            if (info == null) return null;
            Type t = info.GetType();
            IEnumerable<System.Reflection.PropertyInfo> property = from pi in t.GetProperties() where pi.Name.ToLower() == ((string)field).ToLower() select pi;
            // GetValue is given a null index array, so only non-indexed properties can be read
            // this way.
            return property.First().GetValue(info, null);
        }
        #endregion


        #region 获取最近一次发票代码发票号码
        /// <summary>
        /// Calls PQGH on a new Stp instance with xmlIn as its single argument and returns the text
        /// of ZzMwName. It has no debug branch and writes nothing to the log. On failure it returns
        /// plain text, not the error XML the other operations build.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public string Aqmdr(string xmlIn)
        {
            string result = string.Empty;
            // One slot: PQGH receives only xmlIn, in contrast to the four to seven values passed
            // to LzyhokStp1 elsewhere.
            object[] parameterInfo = new object[1];

            try
            {
                // GetTypeFromProgID returns null instead of throwing when the ProgID is not
                // registered. CreateInstance then throws ArgumentNullException, which lands in the
                // catch below; the same holds in every other method.
                Type stp = Type.GetTypeFromProgID("Stp");
                object zsStp = Activator.CreateInstance(stp);
                parameterInfo[0] = xmlIn;
                // The call's return value is discarded. The reply is read from ZzMwName on this
                // same instance afterwards, so the property read must follow this call and use
                // this object.
                stp.InvokeMember("PQGH", BindingFlags.InvokeMethod, null, zsStp, parameterInfo);
                result = (string)GetPropertyValue(zsStp, "ZzMwName");
            }
            catch (Exception er)
            {
                // The prefix uses a full-width colon and no RTN_CODE is present. Callers can only
                // spot a failure by this text prefix.
                result = "Exception：" + er.Message;
            }
            return result;
        }

        #endregion

        #region 发票验证
        /// <summary>
        /// Looks up one invoice by code fpdm and number fphm. Six values go to LzyhokStp1: nsrsbh,
        /// two empty strings, zsmm, fpdm and fphm. skpbh and skpmm are accepted, but the second and
        /// third slots are always filled with empty strings. The reply is returned without parsing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public string Fpcx(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpdm, string fphm)
        {
            // Returns before any COM work, so in debug mode none of the arguments are looked at
            // and any values produce the same reply.
            if (IsDebugEnabled)
            {
                StringBuilder debugMsg = new StringBuilder();

                // This failure variant puts the message as bare text directly inside the root and
                // has no RTN_CODE element. The catch block's error reply, by contrast, has
                // RTN_CODE E1001 and an RTN_MSG.
                if (IsTestException)
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("“This is test exception,发票验证失败！!”\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }
                else
                {
                    // The success variant lists the full set of invoice fields, but every field is
                    // empty and only RTN_CODE holds a value, 0000.
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<RTN_CODE>0000</RTN_CODE>\r\n");
                    debugMsg.Append("<RTN_MSG></RTN_MSG>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<QD_BZ></QD_BZ>\r\n");
                    debugMsg.Append("<GFSBH></GFSBH>\r\n");
                    debugMsg.Append("<GFMC></GFMC>\r\n");
                    debugMsg.Append("<GFDZDH></GFDZDH>\r\n");
                    debugMsg.Append("<GFYHZH></GFYHZH>\r\n");
                    debugMsg.Append("<XFSBH></XFSBH>\r\n");
                    debugMsg.Append("<XFMC></XFMC>\r\n");
                    debugMsg.Append("<XFDZDH></XFDZDH>\r\n");
                    debugMsg.Append("<XFYHZH></XFYHZH>\r\n");
                    debugMsg.Append("<KPR></KPR>\r\n");
                    debugMsg.Append("<SKR></SKR>\r\n");
                    debugMsg.Append("<FHR></FHR>\r\n");
                    debugMsg.Append("<YFP_DM></YFP_DM>\r\n");
                    debugMsg.Append("<YFP_HM></YFP_HM>\r\n");
                    debugMsg.Append("<KPJH></KPJH>\r\n");
                    debugMsg.Append("<ZSFS_DM></ZSFS_DM>\r\n");
                    debugMsg.Append("<ZSFS_MC></ZSFS_MC>\r\n");
                    debugMsg.Append("<HY_BZ></HY_BZ>\r\n");
                    debugMsg.Append("<BMB_BBH></BMB_BBH>\r\n");
                    debugMsg.Append("<QYLX></QYLX>\r\n");
                    debugMsg.Append("<TSPZ></TSPZ>\r\n");
                    debugMsg.Append("<BSQ_FPDM></BSQ_FPDM>\r\n");
                    debugMsg.Append("<BSQ_FPHM></BSQ_FPHM>\r\n");
                    debugMsg.Append("<SYH></SYH>\r\n");
                    debugMsg.Append("<FP_PZXH></FP_PZXH>\r\n");
                    debugMsg.Append("<HBBZ></HBBZ>\r\n");
                    debugMsg.Append("<ZFBZ></ZFBZ>\r\n");
                    debugMsg.Append("<NCP_BZ></NCP_BZ>\r\n");
                    debugMsg.Append("<ZYBZ></ZYBZ>\r\n");
                    debugMsg.Append("<RJPZ_LXBZ></RJPZ_LXBZ>\r\n");
                    debugMsg.Append("<JMSEWZBZ></JMSEWZBZ>\r\n");
                    debugMsg.Append("<SLBZ></SLBZ>\r\n");
                    debugMsg.Append("<SLV></SLV>\r\n");
                    debugMsg.Append("<SEV></SEV>\r\n");
                    debugMsg.Append("<HJJE></HJJE>\r\n");
                    debugMsg.Append("<MM_BBH></MM_BBH>\r\n");
                    debugMsg.Append("<FPMW></FPMW>\r\n");
                    debugMsg.Append("<FP_MXSBW></FP_MXSBW>\r\n");
                    debugMsg.Append("<SSDQ></SSDQ>\r\n");
                    debugMsg.Append("<SYJ_JQBH></SYJ_JQBH>\r\n");
                    debugMsg.Append("<GP_DM></GP_DM>\r\n");
                    debugMsg.Append("<KPRQ></KPRQ>\r\n");
                    debugMsg.Append("<ZFRQ></ZFRQ>\r\n");
                    debugMsg.Append("<ZFR></ZFR>\r\n");
                    debugMsg.Append("<SJSE></SJSE>\r\n");
                    debugMsg.Append("<ZXH></ZXH>\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("<BY2></BY2>\r\n");
                    debugMsg.Append("<BY3></BY3>\r\n");
                    debugMsg.Append("<BY4></BY4>\r\n");
                    debugMsg.Append("<BY5></BY5>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }

                return debugMsg.ToString();
            }

            string result = string.Empty;

            // The component receives exactly these six values in this order. The other operations
            // call the same member name with four, five or seven values, and the count and order
            // are what tell the calls apart here.
            object[] parameterInfo = new object[6];

            try
            {
                // A fresh instance is created on every call, so nothing set by an earlier
                // operation on this class carries over to this one.
                Type stp = Type.GetTypeFromProgID("Stp");
                object zsStp = Activator.CreateInstance(stp);
                parameterInfo[0] = nsrsbh;
                parameterInfo[1] = "";
                parameterInfo[2] = "";
                parameterInfo[3] = zsmm;
                parameterInfo[4] = fpdm;
                parameterInfo[5] = fphm;
                stp.InvokeMember("LzyhokStp1", BindingFlags.InvokeMethod, null, zsStp, parameterInfo);
                // A null property value comes back as null. Unlike Fpkj, nothing here parses the
                // reply, so a reply that is not well-formed XML also reaches the caller unchanged.
                result = (string)GetPropertyValue(zsStp, "ZzMwName");

            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace. The prefix names the component
                // member that was being called.
                log.Error("zsStp1.Stp--zsStp#LzyhokStp1：" + ex.Message);

                // Error reply: RTN_CODE E1001 marks failure and RTN_MSG holds the exception
                // message as it is. FPDM and FPHM are present but empty.
                StringBuilder retMsg = new StringBuilder();
                retMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                retMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                retMsg.Append("<FPDM></FPDM>\r\n");
                retMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                retMsg.Append("<RTN_MSG>" + ex.Message + "</RTN_MSG>\r\n");
                retMsg.Append("<FPHM></FPHM>\r\n");
                retMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                result = retMsg.ToString();
            }

            return result;
        }

        #endregion

        #region 蓝字发票开具
        /// <summary>
        /// Issues an invoice described by xmlIn. Five values go to LzyhokStp1: nsrsbh, two empty
        /// strings, zsmm and xmlIn. fpqqlsh is not sent to the component; it is only used
        /// afterwards to fill the MRJBB element of the parsed reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public string Fpkj(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpqqlsh, string xmlIn)
        {
            if (IsDebugEnabled)
            {
                StringBuilder debugMsg = new StringBuilder();

                // In the canned failure reply, RTN_CODE is E1001 and the message text sits outside
                // any element, between RTN_CODE and KPRQ.
                if (IsTestException)
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                    debugMsg.Append("“This is test exception,蓝字发票开票失败！!”\r\n");
                    debugMsg.Append("<KPRQ></KPRQ>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }
                else
                {
                    // The canned success reply already contains an empty MRJBB; the debug path
                    // returns before the MRJBB fill, so it stays empty here.
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<FPDM></FPDM>\r\n");
                    debugMsg.Append("<GFYHZH></GFYHZH>\r\n");
                    debugMsg.Append("<QD_BZ></QD_BZ>\r\n");
                    debugMsg.Append("<FPHM></FPHM>\r\n");
                    debugMsg.Append("<HJJE></HJJE>\r\n");
                    debugMsg.Append("<SEV></SEV>\r\n");
                    debugMsg.Append("<KPXM></KPXM>\r\n");
                    debugMsg.Append("<HSM></HSM>\r\n");
                    debugMsg.Append("<MRJBB></MRJBB>\r\n");
                    debugMsg.Append("<HBBZ></HBBZ>\r\n");
                    debugMsg.Append("<RTN_CODE>0000</RTN_CODE>\r\n");
                    debugMsg.Append("<RTN_MSG></RTN_MSG>\r\n");
                    debugMsg.Append("<KPRQ></KPRQ>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }

                return debugMsg.ToString();
            }

            string result = string.Empty;

            // Five slots; Fphc and Wlgp use the same layout, with xmlIn last.
            object[] parameterInfo = new object[5];

            try
            {
                Type stp = Type.GetTypeFromProgID("Stp");
                object zsStp = Activator.CreateInstance(stp);

                parameterInfo[0] = nsrsbh;
                parameterInfo[1] = "";
                parameterInfo[2] = "";
                parameterInfo[3] = zsmm;
                parameterInfo[4] = xmlIn;

                stp.InvokeMember("LzyhokStp1", BindingFlags.InvokeMethod, null, zsStp, parameterInfo);

                // The raw reply is kept in result only briefly. It is replaced by the reserialized
                // document below, or by the error reply if parsing fails.
                result = (string)GetPropertyValue(zsStp, "ZzMwName");

                // The reply must be well-formed XML. Any parse error from LoadXml lands in the
                // catch block, so a reply that is not XML becomes the E1001 error reply and is not
                // passed through.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(result);
                XmlNode xmlNode;
                XmlElement ele;

                // The path is relative to the document node, so it only matches when the root
                // element is ATD-01-C01-newInvoiceOutputDataByTaxControlCard-102. Under any other
                // root, both this lookup and the parent lookup return null.
                xmlNode = xmlDoc.SelectSingleNode("ATD-01-C01-newInvoiceOutputDataByTaxControlCard-102/MRJBB");
                // There are three cases. If MRJBB is missing, a new MRJBB holding fpqqlsh is
                // appended as the last child of the root. If it is present but empty, it is filled
                // with fpqqlsh. If it holds text, it is left alone. Example: with fpqqlsh "A1", a
                // reply with <MRJBB></MRJBB> comes back with <MRJBB>A1</MRJBB>, while
                // <MRJBB>B2</MRJBB> stays B2.
                if (xmlNode == null)
                {
                    // When the root has a different name, parentNode is null. AppendChild then
                    // throws NullReferenceException, and the catch turns that into the E1001
                    // reply.
                    XmlNode parentNode = xmlDoc.SelectSingleNode("ATD-01-C01-newInvoiceOutputDataByTaxControlCard-102");
                    ele = xmlDoc.CreateElement("MRJBB");
                    ele.InnerText = fpqqlsh;
                    parentNode.AppendChild(ele);
                }
                else if (string.IsNullOrEmpty(xmlNode.InnerText))
                {
                    xmlNode.InnerText = fpqqlsh;
                }

                // InnerXml reserializes the parsed document. PreserveWhitespace is left false, so
                // the line breaks between elements in the component's reply are dropped and the
                // result comes back as one line.
                result = xmlDoc.InnerXml;

            }
            catch (Exception ex)
            {
                log.Error("zsStp1.Stp--zsStp#LzyhokStp1：" + ex.Message);

                // Same shape as the canned failure reply, except that the message is inside
                // RTN_MSG.
                StringBuilder retMsg = new StringBuilder();
                retMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                retMsg.Append("<FPZLDM></FPZLDM>\r\n");
                retMsg.Append("<FPZLMC></FPZLMC>\r\n");
                retMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                retMsg.Append("<RTN_MSG>" + System.Security.SecurityElement.Escape(ex.Message) + "</RTN_MSG>\r\n");
                retMsg.Append("<KPRQ></KPRQ>\r\n");
                retMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                result = retMsg.ToString();
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Issues the invoice described by xmlIn. It uses the same five-value argument layout and
        /// the same MRJBB fill as Fpkj. Only the canned debug replies differ: they add YFP_DM and
        /// YFP_HM and drop QD_BZ and GFYHZH.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public string Fphc(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpqqlsh, string xmlIn)
        {
            if (IsDebugEnabled)
            {
                StringBuilder debugMsg = new StringBuilder();

                if (IsTestException)
                {
                    // The failure variant matches Fpkj's except for the message text, which again
                    // sits outside any element.
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                    debugMsg.Append("“This is test exception,红字发票开票失败！!”\r\n");
                    debugMsg.Append("<KPRQ></KPRQ>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }
                else
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<YFP_DM></YFP_DM>\r\n");
                    debugMsg.Append("<YFP_HM></YFP_HM>\r\n");
                    debugMsg.Append("<FPDM></FPDM>\r\n");
                    debugMsg.Append("<FPHM></FPHM>\r\n");
                    debugMsg.Append("<HJJE></HJJE>\r\n");
                    debugMsg.Append("<SEV></SEV>\r\n");
                    debugMsg.Append("<KPXM></KPXM>\r\n");
                    debugMsg.Append("<HSM></HSM>\r\n");
                    debugMsg.Append("<MRJBB></MRJBB>\r\n");
                    debugMsg.Append("<HBBZ></HBBZ>\r\n");
                    debugMsg.Append("<RTN_CODE>0000</RTN_CODE>\r\n");
                    debugMsg.Append("<RTN_MSG></RTN_MSG>\r\n");
                    debugMsg.Append("<KPRQ></KPRQ>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }

                return debugMsg.ToString();
            }

            string result = string.Empty;

            // Five slots: nsrsbh, two empty strings, zsmm and xmlIn; fpqqlsh is kept back for the
            // MRJBB step.
            object[] parameterInfo = new object[5];

            try
            {
                Type stp = Type.GetTypeFromProgID("Stp");
                object zsStp = Activator.CreateInstance(stp);

                parameterInfo[0] = nsrsbh;
                parameterInfo[1] = "";
                parameterInfo[2] = "";
                parameterInfo[3] = zsmm;
                parameterInfo[4] = xmlIn;

                stp.InvokeMember("LzyhokStp1", BindingFlags.InvokeMethod, null, zsStp, parameterInfo);

                result = (string)GetPropertyValue(zsStp, "ZzMwName");

                XmlDocument xmlDoc = new XmlDocument();
                // A reply that does not parse ends in the catch block, so callers get either
                // reserialized XML or the E1001 reply, never raw text.
                xmlDoc.LoadXml(result);
                XmlNode xmlNode;
                XmlElement ele;

                // Same lookup as in Fpkj. Only a root named
                // ATD-01-C01-newInvoiceOutputDataByTaxControlCard-102 gets MRJBB filled; under any
                // other root the append below throws and the catch block answers.
                xmlNode = xmlDoc.SelectSingleNode("ATD-01-C01-newInvoiceOutputDataByTaxControlCard-102/MRJBB");
                if (xmlNode == null)
                {
                    XmlNode parentNode = xmlDoc.SelectSingleNode("ATD-01-C01-newInvoiceOutputDataByTaxControlCard-102");
                    ele = xmlDoc.CreateElement("MRJBB");
                    ele.InnerText = fpqqlsh;
                    parentNode.AppendChild(ele);
                }
                else if (string.IsNullOrEmpty(xmlNode.InnerText))
                {
                    // Reached only for an MRJBB that exists but is empty or has no text. A value
                    // the component filled in is never overwritten by fpqqlsh.
                    xmlNode.InnerText = fpqqlsh;
                }

                // As in Fpkj, InnerXml replaces the original text layout with the parser's
                // serialization.
                result = xmlDoc.InnerXml;

            }
            catch (Exception ex)
            {
                log.Error("zsStp1.Stp--zsStp#LzyhokStp1：" + ex.Message);

                StringBuilder retMsg = new StringBuilder();
                retMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                retMsg.Append("<FPZLDM></FPZLDM>\r\n");
                retMsg.Append("<FPZLMC></FPZLMC>\r\n");
                retMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                retMsg.Append("<RTN_MSG>" + System.Security.SecurityElement.Escape(ex.Message) + "</RTN_MSG>\r\n");
                retMsg.Append("<KPRQ></KPRQ>\r\n");
                retMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                result = retMsg.ToString();
            }

            return result;
        }

        /// <summary>
        /// Queries device status. Only four values go to LzyhokStp1: nsrsbh, two empty strings and
        /// zsmm. xmlIn is not sent, and the reply is returned unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public string Sbztcx(string nsrsbh, string skpbh, string skpmm, string zsmm, string xmlIn)
        {
            if (IsDebugEnabled)
            {
                StringBuilder debugMsg = new StringBuilder();

                // The failure variant keeps NSRSBH, SKPBH and BY8 around the bare message text,
                // the same frame the catch block uses.
                if (IsTestException)
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<NSRSBH></NSRSBH>\r\n");
                    debugMsg.Append("<SKPBH></SKPBH>\r\n");
                    debugMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                    debugMsg.Append("“This is test exception,设备状态查询失败！!”\r\n");
                    debugMsg.Append("<BY8></BY8>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }
                else
                {
                    // The success variant has RTN_MSG opened and closed by two separate appends,
                    // which still yields an empty element.
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<NSRSBH></NSRSBH>\r\n");
                    debugMsg.Append("<SKPBH></SKPBH>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<QD_BZ></QD_BZ>\r\n");
                    debugMsg.Append("<GFSBH></GFSBH>\r\n");
                    debugMsg.Append("<GFMC></GFMC>\r\n");
                    debugMsg.Append("<GFDZDH></GFDZDH>\r\n");
                    debugMsg.Append("<GFYHZH></GFYHZH>\r\n");
                    debugMsg.Append("<XFSBH></XFSBH>\r\n");
                    debugMsg.Append("<XFMC></XFMC>\r\n");
                    debugMsg.Append("<XFDZDH></XFDZDH>\r\n");
                    debugMsg.Append("<XFYHZH></XFYHZH>\r\n");
                    debugMsg.Append("<KPR></KPR>\r\n");
                    debugMsg.Append("<SKR></SKR>\r\n");
                    debugMsg.Append("<FHR></FHR>\r\n");
                    debugMsg.Append("<YFP_DM></YFP_DM>\r\n");
                    debugMsg.Append("<YFP_HM></YFP_HM>\r\n");
                    debugMsg.Append("<KPJH></KPJH>\r\n");
                    debugMsg.Append("<RTN_CODE>0000</RTN_CODE>\r\n");
                    debugMsg.Append("<RTN_MSG>");
                    debugMsg.Append("</RTN_MSG>\r\n");
                    debugMsg.Append("<BY8></BY8>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }

                return debugMsg.ToString();
            }

            string result = string.Empty;

            // Four slots, one fewer than Fpkj. With this count the component receives no XML
            // payload.
            object[] parameterInfo = new object[4];

            try
            {
                Type stp = Type.GetTypeFromProgID("Stp");
                object zsStp = Activator.CreateInstance(stp);

                parameterInfo[0] = nsrsbh;
                parameterInfo[1] = "";
                parameterInfo[2] = "";
                parameterInfo[3] = zsmm;

                stp.InvokeMember("LzyhokStp1", BindingFlags.InvokeMethod, null, zsStp, parameterInfo);
                // No rewriting of the return code follows, so whatever code the component reports
                // is what the caller sees.
                result = (string)GetPropertyValue(zsStp, "ZzMwName");

            }
            catch (Exception ex)
            {
                log.Error("zsStp1.Stp--zsStp#LzyhokStp1：" + ex.Message);

                // The error reply keeps the NSRSBH, SKPBH and BY8 frame of the debug replies, with
                // those elements empty.
                StringBuilder retMsg = new StringBuilder();
                retMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                retMsg.Append("<NSRSBH></NSRSBH>\r\n");
                retMsg.Append("<SKPBH></SKPBH>\r\n");
                retMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                retMsg.Append("<RTN_MSG>" + ex.Message + "</RTN_MSG>\r\n");
                retMsg.Append("<BY8></BY8>\r\n");
                retMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");

                result = retMsg.ToString();
            }

            return result;
        }

        #region 蓝字发票开具（红字发票对应）
        /// <summary>
        /// Sends the same four values as Sbztcx (nsrsbh, two empty strings and zsmm); xmlIn is not
        /// passed. The reply text is then patched by a string replacement before it is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public string Fpkccx(string nsrsbh, string skpbh, string skpmm, string zsmm, string xmlIn)
        {
            if (IsDebugEnabled)
            {
                StringBuilder debugMsg = new StringBuilder();

                // The canned failure variant carries DATASOURCE, FPZLDM and BY2 around the bare
                // message text.
                if (IsTestException)
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                    debugMsg.Append("“This is test exception,红字发票开票失败！!”\r\n");
                    debugMsg.Append("<BY2></BY2>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }
                else
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<QD_BZ></QD_BZ>\r\n");
                    debugMsg.Append("<GP_DM></GP_DM>\r\n");
                    debugMsg.Append("<SYH></SYH>\r\n");
                    debugMsg.Append("<KPJH></KPJH>\r\n");
                    debugMsg.Append("<SSDQ></SSDQ>\r\n");
                    debugMsg.Append("<SYJ_JQBH></SYJ_JQBH>\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("<RTN_CODE>0000</RTN_CODE>\r\n");
                    debugMsg.Append("<RTN_MSG></RTN_MSG>\r\n");
                    debugMsg.Append("<BY2></BY2>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }

                return debugMsg.ToString();
            }

            string result = string.Empty;

            // Four slots, the same argument layout as Sbztcx.
            object[] parameterInfo = new object[4];

            try
            {
                Type stp = Type.GetTypeFromProgID("Stp");
                object zsStp = Activator.CreateInstance(stp);

                parameterInfo[0] = nsrsbh;
                parameterInfo[1] = "";
                parameterInfo[2] = "";
                parameterInfo[3] = zsmm;

                stp.InvokeMember("LzyhokStp1", BindingFlags.InvokeMethod, null, zsStp, parameterInfo);
                result = (string)GetPropertyValue(zsStp, "ZzMwName");

                // This inserts plain text rather than editing XML: after every closing
                // HZXXQRBH_BBH tag, an empty HZXXDBH_BBH element is added on a new line. Example:
                // "<HZXXQRBH_BBH>1</HZXXQRBH_BBH>" becomes that same text followed by CRLF and
                // "<HZXXDBH_BBH></HZXXDBH_BBH>". A reply without that tag is unchanged, and a null
                // reply makes Replace throw into the catch block.
                result = result.Replace("</HZXXQRBH_BBH>", "</HZXXQRBH_BBH>\r\n<HZXXDBH_BBH></HZXXDBH_BBH>");

            }
            catch (Exception ex)
            {
                log.Error("zsStp1.Stp--zsStp#LzyhokStp1：" + ex.Message);

                // The error reply has the same frame as the debug failure variant, with the
                // message in RTN_MSG.
                StringBuilder retMsg = new StringBuilder();
                retMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                retMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                retMsg.Append("<FPZLDM></FPZLDM>\r\n");
                retMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                retMsg.Append("<RTN_MSG>" + ex.Message + "</RTN_MSG>\r\n");
                retMsg.Append("<BY2></BY2>\r\n");
                retMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");

                result = retMsg.ToString();
            }

            return result;
        }
        #endregion

        #region 网络发票购票
        /// <summary>
        /// Sends five values to LzyhokStp1: nsrsbh, two empty strings, zsmm and xmlIn. The reply is
        /// returned unchanged. svrIp and svrPort are accepted but are not placed in the argument
        /// array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public string Wlgp(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            if (IsDebugEnabled)
            {
                StringBuilder debugMsg = new StringBuilder();

                if (IsTestException)
                {
                    // In this failure variant RTN_CODE comes first and the message text follows it
                    // directly, before the empty data elements.
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                    debugMsg.Append("“This is test exception,网络发票购票失败！!”\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<SYJ_JQBH></SYJ_JQBH>\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }
                else
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<QD_BZ></QD_BZ>\r\n");
                    debugMsg.Append("<GP_DM></GP_DM>\r\n");
                    debugMsg.Append("<FPDM></FPDM>\r\n");
                    debugMsg.Append("<SYH></SYH>\r\n");
                    debugMsg.Append("<KPJH></KPJH>\r\n");
                    debugMsg.Append("<SSDQ></SSDQ>\r\n");
                    debugMsg.Append("<SYJ_JQBH></SYJ_JQBH>\r\n");
                    debugMsg.Append("<RTN_CODE>0000</RTN_CODE>\r\n");
                    debugMsg.Append("<RTN_MSG></RTN_MSG>\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }

                return debugMsg.ToString();
            }

            string result = string.Empty;

            // Five slots, the same layout as Fpkj and Fphc; the component cannot tell these calls
            // apart by argument count alone.
            object[] parameterInfo = new object[5];

            try
            {
                Type stp = Type.GetTypeFromProgID("Stp");
                object zsStp = Activator.CreateInstance(stp);
                parameterInfo[0] = nsrsbh;
                parameterInfo[1] = "";
                parameterInfo[2] = "";
                parameterInfo[3] = zsmm;
                parameterInfo[4] = xmlIn;

                stp.InvokeMember("LzyhokStp1", BindingFlags.InvokeMethod, null, zsStp, parameterInfo);
                // No code mapping follows, unlike Fpsc, so the component's own RTN_CODE values
                // reach the caller as they are.
                result = (string)GetPropertyValue(zsStp, "ZzMwName");

            }
            catch (Exception ex)
            {
                log.Error("zsStp1.Stp--zsStp#LzyhokStp1：" + ex.Message);

                // The error frame keeps DATASOURCE, FPZLDM and BY1, matching the fields that the
                // failure variant shares with the success variant.
                StringBuilder retMsg = new StringBuilder();
                retMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                retMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                retMsg.Append("<FPZLDM></FPZLDM>\r\n");
                retMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                retMsg.Append("<RTN_MSG>" + ex.Message + "</RTN_MSG>\r\n");
                retMsg.Append("<BY1></BY1>\r\n");
                retMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");

                result = retMsg.ToString();
            }

            return result;
        }

        #endregion

        #region 网络发票上传
        /// <summary>
        /// Uploads using xmlIn. Seven values go to LzyhokStp1, with the second, third, fifth and
        /// sixth slots set to empty strings, so skpbh, skpmm, svrIp and svrPort are not forwarded.
        /// The reply's return codes are then rewritten to the 0000/E1001 convention of this class's
        /// own replies.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public string Fpsc(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            if (IsDebugEnabled)
            {
                StringBuilder debugMsg = new StringBuilder();

                if (IsTestException)
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<QD_BZ></QD_BZ>\r\n");
                    debugMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                    debugMsg.Append("“This is test exception,网络发票上传失败！!”\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }
                else
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<RTN_CODE>0000</RTN_CODE>\r\n");
                    debugMsg.Append("<RTN_MSG></RTN_MSG>\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }

                return debugMsg.ToString();
            }

            string result = string.Empty;

            // Seven slots: the two extra empty strings at indexes 4 and 5 push xmlIn to the last
            // position, the layout shared by Fpscjg, Sjcb and Jkfx.
            object[] parameterInfo = new object[7];

            try
            {
                Type stp = Type.GetTypeFromProgID("Stp");
                object zsStp = Activator.CreateInstance(stp);

                parameterInfo[0] = nsrsbh;
                parameterInfo[1] = "";
                parameterInfo[2] = "";
                parameterInfo[3] = zsmm;
                parameterInfo[4] = "";
                parameterInfo[5] = "";
                parameterInfo[6] = xmlIn;

                stp.InvokeMember("LzyhokStp1", BindingFlags.InvokeMethod, null, zsStp, parameterInfo);

                result = (string)GetPropertyValue(zsStp, "ZzMwName");

                // Maps the component's success code 0 to 0000. The match needs the exact text
                // including the trailing CRLF, so "<RTN_CODE>0</RTN_CODE>" followed by a bare LF,
                // or written with spaces, stays as it is.
                result = result.Replace("<RTN_CODE>0</RTN_CODE>\r\n", "<RTN_CODE>0000</RTN_CODE>\r\n");
                // Maps -1 to E1001, the failure code the catch block uses; any other code passes
                // through unchanged. Fpsc is the only method that maps -1; Fpscjg, Sjcb and Jkfx
                // map only 0.
                result = result.Replace("<RTN_CODE>-1</RTN_CODE>\r\n", "<RTN_CODE>E1001</RTN_CODE>\r\n");
                // A single pass of non-overlapping replacement. Two CRLFs in a row become one, but
                // three in a row become two, because the third pair remains after the first match
                // is consumed.
                result = result.Replace("\r\n\r\n", "\r\n");

            }
            catch (Exception ex)
            {
                log.Error("zsStp1.Stp--zsStp#LzyhokStp1：" + ex.Message);

                // The error frame includes QD_BZ, as the debug failure variant does, and puts the
                // message in RTN_MSG.
                StringBuilder retMsg = new StringBuilder();
                retMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                retMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                retMsg.Append("<FPZLDM></FPZLDM>\r\n");
                retMsg.Append("<QD_BZ></QD_BZ>\r\n");
                retMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                retMsg.Append("<RTN_MSG>" + ex.Message + "</RTN_MSG>\r\n");
                retMsg.Append("<BY1></BY1>\r\n");
                retMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");

                result = retMsg.ToString();
            }

            return result;
        }
        #endregion

        #region 网络发票获取结果
        /// <summary>
        /// Fetches an upload result with the same seven-value layout as Fpsc. Only the success code
        /// 0 is rewritten to 0000, so a -1 from the component reaches the caller as -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public string Fpscjg(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            if (IsDebugEnabled)
            {
                StringBuilder debugMsg = new StringBuilder();

                if (IsTestException)
                {
                    // The failure variant's message text is the same as Fpsc's; only FPZLMC
                    // replaces QD_BZ in the frame.
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                    debugMsg.Append("“This is test exception,网络发票上传失败！!”\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }
                else
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<RTN_CODE>0000</RTN_CODE>\r\n");
                    debugMsg.Append("<RTN_MSG></RTN_MSG>\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }

                return debugMsg.ToString();
            }

            string result = string.Empty;

            // Seven slots; indexes 4 and 5 are empty strings in place of svrIp and svrPort.
            object[] parameterInfo = new object[7];

            try
            {
                Type stp = Type.GetTypeFromProgID("Stp");
                object zsStp = Activator.CreateInstance(stp);

                parameterInfo[0] = nsrsbh;
                parameterInfo[1] = "";
                parameterInfo[2] = "";
                parameterInfo[3] = zsmm;
                parameterInfo[4] = "";
                parameterInfo[5] = "";
                parameterInfo[6] = xmlIn;
                stp.InvokeMember("LzyhokStp1", BindingFlags.InvokeMethod, null, zsStp, parameterInfo);

                result = (string)GetPropertyValue(zsStp, "ZzMwName");

                // Uses the same exact-text match as in Fpsc: without the trailing CRLF nothing
                // changes, and blank lines are not collapsed here.
                result = result.Replace("<RTN_CODE>0</RTN_CODE>\r\n", "<RTN_CODE>0000</RTN_CODE>\r\n");

            }
            catch (Exception ex)
            {
                log.Error("zsStp1.Stp--zsStp#LzyhokStp1：" + ex.Message);

                // The error frame matches the debug failure variant of this method, with the
                // message moved into RTN_MSG.
                StringBuilder retMsg = new StringBuilder();
                retMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                retMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                retMsg.Append("<FPZLDM></FPZLDM>\r\n");
                retMsg.Append("<FPZLMC></FPZLMC>\r\n");
                retMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                retMsg.Append("<RTN_MSG>" + ex.Message + "</RTN_MSG>\r\n");
                retMsg.Append("<BY1></BY1>\r\n");
                retMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");

                result = retMsg.ToString();
            }

            return result;
        }
        #endregion

        #region 售票（发票上传与开具）
        /// <summary>
        /// Makes the same seven-value call as Fpscjg and applies the same rewrite of 0 to 0000.
        /// Codes other than 0 pass through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public string Sjcb(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            if (IsDebugEnabled)
            {
                StringBuilder debugMsg = new StringBuilder();

                if (IsTestException)
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                    // Unlike the other debug failure variants, this one wraps the message in
                    // RTN_MSG, the same place the catch block puts ex.Message.
                    debugMsg.Append("<RTN_MSG>");
                    debugMsg.Append("“This is test exception,发票上传（发票开具）失败！!”");
                    debugMsg.Append("</RTN_MSG>\r\n");
                    debugMsg.Append("<FPZLMC></FPZLMC>\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }
                else
                {
                    // The success variant has no FPZLMC, which the failure variant includes.
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<RTN_CODE>0000</RTN_CODE>\r\n");
                    debugMsg.Append("<RTN_MSG></RTN_MSG>\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }

                return debugMsg.ToString();
            }

            string result = string.Empty;

            // Seven slots, in the Fpsc layout: nsrsbh, two empty strings, zsmm, two empty strings,
            // then xmlIn.
            object[] parameterInfo = new object[7];

            try
            {
                Type stp = Type.GetTypeFromProgID("Stp");
                object zsStp = Activator.CreateInstance(stp);

                parameterInfo[0] = nsrsbh;
                parameterInfo[1] = "";
                parameterInfo[2] = "";
                parameterInfo[3] = zsmm;
                parameterInfo[4] = "";
                parameterInfo[5] = "";
                parameterInfo[6] = xmlIn;
                stp.InvokeMember("LzyhokStp1", BindingFlags.InvokeMethod, null, zsStp, parameterInfo);

                result = (string)GetPropertyValue(zsStp, "ZzMwName");

                // Only "<RTN_CODE>0</RTN_CODE>" followed by CRLF is rewritten; a failure code from
                // the component is returned as is.
                result = result.Replace("<RTN_CODE>0</RTN_CODE>\r\n", "<RTN_CODE>0000</RTN_CODE>\r\n");

            }
            catch (Exception ex)
            {
                log.Error("zsStp1.Stp--zsStp#LzyhokStp1：" + ex.Message);

                // The error frame has no FPZLMC, the same as the debug success variant.
                StringBuilder retMsg = new StringBuilder();
                retMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                retMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                retMsg.Append("<FPZLDM></FPZLDM>\r\n");
                retMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                retMsg.Append("<RTN_MSG>" + ex.Message + "</RTN_MSG>\r\n");
                retMsg.Append("<BY1></BY1>\r\n");
                retMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");

                result = retMsg.ToString();
            }

            return result;
        }
        #endregion

        #region 发票修复
        /// <summary>
        /// Makes the same seven-value call as Fpsc, with svrIp and svrPort not forwarded, and the
        /// same rewrite of 0 to 0000. A -1 and any other code pass through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public string Jkfx(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            if (IsDebugEnabled)
            {
                StringBuilder debugMsg = new StringBuilder();

                if (IsTestException)
                {
                    // The failure variant places the message as bare text between RTN_CODE and
                    // BY1.
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                    debugMsg.Append("“This is test exception,发票修复失败！!”\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }
                else
                {
                    debugMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                    debugMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                    debugMsg.Append("<FPZLDM></FPZLDM>\r\n");
                    debugMsg.Append("<RTN_CODE>0000</RTN_CODE>\r\n");
                    debugMsg.Append("<RTN_MSG></RTN_MSG>\r\n");
                    debugMsg.Append("<BY1></BY1>\r\n");
                    debugMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                }

                return debugMsg.ToString();
            }

            string result = string.Empty;

            // Same layout as Fpsc: indexes 4 and 5 hold empty strings and xmlIn goes last.
            object[] parameterInfo = new object[7];

            try
            {
                Type stp = Type.GetTypeFromProgID("Stp");
                object zsStp = Activator.CreateInstance(stp);

                parameterInfo[0] = nsrsbh;
                parameterInfo[1] = "";
                parameterInfo[2] = "";
                parameterInfo[3] = zsmm;
                parameterInfo[4] = "";
                parameterInfo[5] = "";
                parameterInfo[6] = xmlIn;

                stp.InvokeMember("LzyhokStp1", BindingFlags.InvokeMethod, null, zsStp, parameterInfo);

                result = (string)GetPropertyValue(zsStp, "ZzMwName");

                // Without this rewrite, a success would read 0 while the debug and error replies
                // use 0000 and E1001. A caller comparing RTN_CODE with 0000 would then miss the
                // raw 0.
                result = result.Replace("<RTN_CODE>0</RTN_CODE>\r\n", "<RTN_CODE>0000</RTN_CODE>\r\n");

            }
            catch (Exception ex)
            {
                log.Error("zsStp1.Stp--zsStp#LzyhokStp1：" + ex.Message);

                // The error shape mirrors this method's debug failure variant, but with the
                // message inside RTN_MSG.
                StringBuilder retMsg = new StringBuilder();
                retMsg.Append("<ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");
                retMsg.Append("<DATASOURCE></DATASOURCE>\r\n");
                retMsg.Append("<FPZLDM></FPZLDM>\r\n");
                retMsg.Append("<RTN_CODE>E1001</RTN_CODE>\r\n");
                retMsg.Append("<RTN_MSG>" + ex.Message + "</RTN_MSG>\r\n");
                retMsg.Append("<BY1></BY1>\r\n");
                retMsg.Append("</ATD-01-C01-newInvoiceTaxCardInf-102>\r\n");

                result = retMsg.ToString();
            }

            return result;
        }
        #endregion
    }

}
