/*
 * Exposes the ITaxCardService operations by forwarding each call to one function exported by a
 * native library, and turns the text that function writes back into the return value. Every method
 * follows the same path. It allocates a 100 KB output buffer, makes one synchronous native call
 * with the caller's identifiers and XML, runs the buffer through fixed string replacements and
 * returns it. Issue and reversal add a step: they splice the output, parse it as XML and make sure
 * a Sjh element carries the caller's fpqqlsh. Only constants and a static logger are shared, so
 * calls need no particular order, and each method logs any exception and returns an empty string.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Text;
using log4net;

namespace misalia.Card
{
    /// <summary>
    /// Holds no instance fields: every member is a constant, a native import or the static logger,
    /// so one instance can take any sequence of calls without carrying anything from one call to
    /// the next.
    /// </summary>
    class NisecTaxCardService : ITaxCardService
    {
        /// <summary>
        /// Logger named after this class and shared by all instances; every method writes its
        /// caught exceptions here, and Fpkj and Fphc also write their spliced output at Info level.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Three pattern/replacement pairs applied with String.Replace to native output, always in
        /// the order 1, 2, 3, so text produced by an earlier replacement can still be matched by a
        /// later pattern; some methods apply only pair 3.
        /// </summary>
        private const string OutputPattern1 = "OUTPUT_PATTERN_1";
        private const string OutputReplacement1 = "";
        private const string OutputPattern2 = "OUTPUT_PATTERN_2";
        private const string OutputReplacement2 = "";
        private const string OutputPattern3 = "OUTPUT_PATTERN_3";
        private const string OutputReplacement3 = "";
        /// <summary>
        /// Text placed by Fpkj and Fphc between the part of the output before the "InputInvs"
        /// marker and the part that resumes after the "Invs" marker.
        /// </summary>
        private const string InvsJoint = "";

        /// <summary>
        /// All imports share one shape: input strings are marshalled as ANSI by default, and the
        /// StringBuilder is a caller-allocated buffer the library fills. The size argument passes
        /// that buffer's capacity by reference, and the StdCall convention must match the export or
        /// the call stack is corrupted.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("NISEC_DZFP.dll", EntryPoint = "setaqm", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int setaqm(string inXml, StringBuilder outXml, ref int size);

        [System.Runtime.InteropServices.DllImport("NISEC_DZFP.dll", EntryPoint = "getDzfpxx", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int getDzfpxx(string nsrsbh, string skpbh, string skppin, string fpdm, string fphm, StringBuilder outXml, ref int size);

        [System.Runtime.InteropServices.DllImport("NISEC_DZFP.dll", EntryPoint = "fpkj_dzfp", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int fpkj_dzfp(string nsrsbh, string skpbh, string skppin, string capin, string inXml, StringBuilder outXml, ref int size);

        [System.Runtime.InteropServices.DllImport("NISEC_DZFP.dll", EntryPoint = "getCardStatus", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int getCardStatus(string nsrsbh, string skpbh, string skppin, StringBuilder outXml, ref int size);

        /// <summary>
        /// Unlike the other imports, this one is loaded from the relative path Einv\EinvUtil.dll;
        /// if that file cannot be found the call throws DllNotFoundException, which Fpkccx catches.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Einv\\EinvUtil.dll", EntryPoint = "queryVolume", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int queryVolume(string nsrsbh, string skpbh, string skppin, StringBuilder outXml, ref int size);

        /// <summary>
        /// buyInvoice and the four *_dzfp imports below also receive capin and the server address
        /// and port, passed through unchanged from the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("NISEC_DZFP.dll", EntryPoint = "buyInvoice", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int buyInvoice(string nsrsbh, string skpbh, string skppin, string capin, string svrIp, string svrPort, string inXml, StringBuilder outXml, ref int size);

        [System.Runtime.InteropServices.DllImport("NISEC_DZFP.dll", EntryPoint = "fpsc_dzfp", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int fpsc_dzfp(string nsrsbh, string skpbh, string skppin, string capin, string svrIp, string svrPort, string inXml, StringBuilder outXml, ref int size);

        [System.Runtime.InteropServices.DllImport("NISEC_DZFP.dll", EntryPoint = "fpscjg_dzfp", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int fpscjg_dzfp(string nsrsbh, string skpbh, string skppin, string capin, string svrIp, string svrPort, string inXml, StringBuilder outXml, ref int size);

        [System.Runtime.InteropServices.DllImport("NISEC_DZFP.dll", EntryPoint = "sjcb_dzfp", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int sjcb_dzfp(string nsrsbh, string skpbh, string skppin, string capin, string svrIp, string svrPort, string inXml, StringBuilder outXml, ref int size);

        [System.Runtime.InteropServices.DllImport("NISEC_DZFP.dll", EntryPoint = "jkfx_dzfp", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int jkfx_dzfp(string nsrsbh, string skpbh, string skppin, string capin, string svrIp, string svrPort, string inXml, StringBuilder outXml, ref int size);


        /// <summary>
        /// Passes the caller's XML to setaqm unchanged and returns the output after all three
        /// replacements; it sends no taxpayer or device identifiers.
        /// </summary>
        public string Aqmdr(string xmlIn)
        {
            try
            {
                // 100 * 1024 = 102,400 characters, used both as the StringBuilder capacity and as
                // the size the library is told it may fill; ToString returns whatever the library
                // wrote into that buffer.
                int outSize = 100 * 1024;

                StringBuilder outPara = new StringBuilder(outSize);
                int result = setaqm(xmlIn, outPara, ref outSize);

                string outStr = outPara.ToString();
                outStr = outStr.Replace(OutputPattern1, OutputReplacement1);
                outStr = outStr.Replace(OutputPattern2, OutputReplacement2);
                outStr = outStr.Replace(OutputPattern3, OutputReplacement3);
                return outStr;
            }
            catch (Exception ex)
            {
                // Any exception, including a missing DLL or entry point, is logged with its
                // message only and becomes "", so callers must treat an empty string as failure.
                log.Error("NisecTaxCardService.Aqmdr发生异常." + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Passes the device identifiers plus fpdm and fphm to getDzfpxx and returns the output
        /// after all three replacements.
        /// </summary>
        public String Fpcx(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpdm, string fphm)
        {
            try
            {
                int outSize = 100 * 1024;

                StringBuilder outPara = new StringBuilder(outSize);
                int result = getDzfpxx(nsrsbh, skpbh, skpmm, fpdm, fphm, outPara, ref outSize);

                string outStr = outPara.ToString();
                outStr = outStr.Replace(OutputPattern1, OutputReplacement1);
                outStr = outStr.Replace(OutputPattern2, OutputReplacement2);
                outStr = outStr.Replace(OutputPattern3, OutputReplacement3);
                return outStr;
            }
            catch (Exception ex)
            {
                log.Error("NisecTaxCardService.Fpcx发生异常." + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Calls fpkj_dzfp with xmlIn, then splices the output and re-serializes it through an
        /// XmlDocument, so the result can differ from the library text even where no replacement
        /// pattern matches.
        /// </summary>
        public string Fpkj(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpqqlsh, string xmlIn)
        {
            try
            {
                int outSize = 100 * 1024;
                StringBuilder outPara = new StringBuilder(outSize);

                int result = fpkj_dzfp(nsrsbh, skpbh, skpmm, zsmm, xmlIn, outPara, ref outSize);

                string strInv = outPara.ToString();
                // The splice runs only when both markers are found; if either is missing, the
                // output goes to the parser unchanged.
                int iPos1 = strInv.IndexOf("\"InputInvs\":");
                int iPos2 = strInv.IndexOf("\"Invs\":");

                if (-1 != iPos1 && -1 != iPos2)
                {
                    // Keeps the text before "InputInvs", appends InvsJoint, then resumes just
                    // past the "Invs": marker. For example, iPos1 = 20 and iPos2 = 80 keep
                    // characters 0–19 and then copy from index 87 (80 plus the marker's 7
                    // characters) to the end.
                    string strInput = strInv.Substring(0, iPos1);
                    strInput += InvsJoint;
                    string strInv2 = strInv.Substring(iPos2 + "\"Invs\":".Length);
                    strInput += strInv2;

                    strInv = strInput;
                }

                // The spliced text is logged before parsing, so output that fails to load as XML
                // can still be inspected.
                log.Info("Nisec fpkj 1 :" + strInv);

                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // A null resolver keeps LoadXml from fetching any external DTD or entity the
                // output refers to; text that is not well-formed makes LoadXml throw XmlException,
                // which ends in the catch and returns "".
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(strInv);
                // If /Fpxx/Zsxx/Sjh is absent, a new Sjh holding fpqqlsh is appended to the first
                // Inv under /Fpxx/Fpsj; if it exists but is empty it is filled; a non-empty Sjh is
                // left as it is.
                System.Xml.XmlNode a = xmlDoc.SelectSingleNode("/Fpxx/Zsxx/Sjh");

                if (a == null)
                {
                    // When no /Fpxx/Fpsj/Inv exists either, root is null and no Sjh is added, so
                    // the library's output is returned as it stands.
                    System.Xml.XmlNode root = xmlDoc.SelectSingleNode("/Fpxx/Fpsj/Inv[1]");
                    System.Xml.XmlNode a2 = xmlDoc.CreateElement("Sjh");
                    a2.InnerText = fpqqlsh;
                    if (root != null) root.AppendChild(a2);
                }
                else if (String.IsNullOrEmpty(a.InnerText))
                {
                    a.InnerText = fpqqlsh;
                }

                // InnerXml re-serializes the whole document, and only pair 3 is applied to it, not
                // pairs 1 and 2.
                strInv = xmlDoc.InnerXml;
                return strInv.Replace(OutputPattern3, OutputReplacement3);
            }
            catch (Exception err)
            {
                log.Error("fpkj_dzfp发生异常." + err.Message);
                return "";
            }
        }

        /// <summary>
        /// Calls the same native function fpkj_dzfp and performs the same splice and Sjh steps as
        /// Fpkj, so the only difference in what the library receives is the xmlIn the caller
        /// supplies.
        /// </summary>
        public String Fphc(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpqqlsh, string xmlIn)
        {
            try
            {
                int outSize = 100 * 1024;
                StringBuilder outPara = new StringBuilder(outSize);
                int result = fpkj_dzfp(nsrsbh, skpbh, skpmm, zsmm, xmlIn, outPara, ref outSize);

                string strInv = outPara.ToString();
                int iPos1 = strInv.IndexOf("\"InputInvs\":");
                int iPos2 = strInv.IndexOf("\"Invs\":");

                if (-1 != iPos1 && -1 != iPos2)
                {
                    string strInput = strInv.Substring(0, iPos1);
                    strInput += InvsJoint;
                    string strInv2 = strInv.Substring(iPos2 + "\"Invs\":".Length);
                    strInput += strInv2;

                    strInv = strInput;
                }

                log.Info("Nisec fphc 1 :" + strInv);

                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(strInv);
                System.Xml.XmlNode a = xmlDoc.SelectSingleNode("/Fpxx/Zsxx/Sjh");

                if (a == null)
                {
                    System.Xml.XmlNode root = xmlDoc.SelectSingleNode("/Fpxx/Fpsj/Inv[1]");
                    System.Xml.XmlNode a2 = xmlDoc.CreateElement("Sjh");
                    a2.InnerText = fpqqlsh;
                    if (root != null) root.AppendChild(a2);
                }
                else if (String.IsNullOrEmpty(a.InnerText))
                {
                    a.InnerText = fpqqlsh;
                }

                string returnStr = xmlDoc.InnerXml;
                returnStr = returnStr.Replace(OutputPattern3, OutputReplacement3);

                return returnStr;
            }
            catch (Exception err)
            {
                // The message names fpkj_dzfp because that is the native function this method
                // calls.
                log.Error("fpkj_dzfp发生异常." + err.Message);
                return "";
            }
        }

        /// <summary>
        /// Sends only the taxpayer and device identifiers to getCardStatus and applies only
        /// replacement pair 3.
        /// </summary>
        public string Sbztcx(string nsrsbh, string skpbh, string skpmm, string zsmm, string xmlIn)
        {
            try
            {
                int outSize = 100 * 1024;

                StringBuilder outPara = new StringBuilder(outSize);
                int result = getCardStatus(nsrsbh, skpbh, skpmm, outPara, ref outSize);

                string outStr = outPara.ToString();
                outStr = outStr.Replace(OutputPattern3, OutputReplacement3);
                return outStr;
            }
            catch (Exception ex)
            {
                log.Error("NisecTaxCardService.Sbztcx发生异常." + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Follows the same path as Sbztcx but calls queryVolume from EinvUtil.dll, the one import
        /// not taken from NISEC_DZFP.dll.
        /// </summary>
        public string Fpkccx(string nsrsbh, string skpbh, string skpmm, string zsmm, string xmlIn)
        {
            try
            {
                int outSize = 100 * 1024;

                StringBuilder outPara = new StringBuilder(outSize);
                int result = queryVolume(nsrsbh, skpbh, skpmm, outPara, ref outSize);

                string outStr = outPara.ToString();
                outStr = outStr.Replace(OutputPattern3, OutputReplacement3);
                return outStr;
            }
            catch (Exception ex)
            {
                log.Error("NisecTaxCardService.Fpkccx发生异常." + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Forwards every argument, including capin and the server address and port, to buyInvoice
        /// and applies only replacement pair 3.
        /// </summary>
        public string Wlgp(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            try
            {
                int outSize = 100 * 1024;

                StringBuilder outPara = new StringBuilder(outSize);
                int result = buyInvoice(nsrsbh, skpbh, skpmm, zsmm, svrIp, svrPort, xmlIn, outPara, ref outSize);

                string outStr = outPara.ToString();
                outStr = outStr.Replace(OutputPattern3, OutputReplacement3);
                return outStr;
            }
            catch (Exception err)
            {
                log.Error("buyInvoice发生异常." + err.Message);
                return "";
            }
        }

        /// <summary>
        /// Fpsc, Fpscjg, Sjcb and Jkfx share one shape: a native call that takes the server address
        /// and xmlIn, followed by all three replacements.
        /// </summary>
        public string Fpsc(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            try
            {
                int outSize = 100 * 1024;
                StringBuilder outPara = new StringBuilder(outSize);
                int result = fpsc_dzfp(nsrsbh, skpbh, skpmm, zsmm, svrIp, svrPort, xmlIn, outPara, ref outSize);

                string outStr2 = outPara.ToString();
                outStr2 = outStr2.Replace(OutputPattern1, OutputReplacement1);
                outStr2 = outStr2.Replace(OutputPattern2, OutputReplacement2);
                outStr2 = outStr2.Replace(OutputPattern3, OutputReplacement3);
                return outStr2;
            }
            catch (Exception err)
            {
                log.Error("fpsc_dzfp发生异常." + err.Message);
                return "";
            }
        }

        /// <summary>
        /// Nothing from an earlier Fpsc call is kept in this class, so anything that links this
        /// request to a previous upload must travel in xmlIn.
        /// </summary>
        public string Fpscjg(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            try
            {
                int outSize = 100 * 1024;
                StringBuilder outPara = new StringBuilder(outSize);
                int result = fpscjg_dzfp(nsrsbh, skpbh, skpmm, zsmm, svrIp, svrPort, xmlIn, outPara, ref outSize);

                string outStr2 = outPara.ToString();
                outStr2 = outStr2.Replace(OutputPattern1, OutputReplacement1);
                outStr2 = outStr2.Replace(OutputPattern2, OutputReplacement2);
                outStr2 = outStr2.Replace(OutputPattern3, OutputReplacement3);
                return outStr2;
            }
            catch (Exception err)
            {
                log.Error("fpscjg_dzfp发生异常." + err.Message);
                return "";
            }
        }

        /// <summary>
        /// Forwards to sjcb_dzfp with the same arguments as Fpsc and cleans the output the same
        /// way.
        /// </summary>
        public string Sjcb(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            try
            {
                int outSize = 100 * 1024;
                StringBuilder outPara = new StringBuilder(outSize);
                int result = sjcb_dzfp(nsrsbh, skpbh, skpmm, zsmm, svrIp, svrPort, xmlIn, outPara, ref outSize);

                string outStr2 = outPara.ToString();
                outStr2 = outStr2.Replace(OutputPattern1, OutputReplacement1);
                outStr2 = outStr2.Replace(OutputPattern2, OutputReplacement2);
                outStr2 = outStr2.Replace(OutputPattern3, OutputReplacement3);
                return outStr2;
            }
            catch (Exception err)
            {
                log.Error("Sjcb发生异常." + err.Message);
                return "";
            }
        }

        /// <summary>
        /// Forwards to jkfx_dzfp; like the other server-bound methods it applies all three
        /// replacements and returns "" when any exception is thrown.
        /// </summary>
        public string Jkfx(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            try
            {
                int outSize = 100 * 1024;
                StringBuilder outPara = new StringBuilder(outSize);
                int result = jkfx_dzfp(nsrsbh, skpbh, skpmm, zsmm, svrIp, svrPort, xmlIn, outPara, ref outSize);

                string outStr2 = outPara.ToString();
                outStr2 = outStr2.Replace(OutputPattern1, OutputReplacement1);
                outStr2 = outStr2.Replace(OutputPattern2, OutputReplacement2);
                outStr2 = outStr2.Replace(OutputPattern3, OutputReplacement3);
                return outStr2;
            }
            catch (Exception err)
            {
                log.Error("Jkfx发生异常." + err.Message);
                return "";
            }
        }
    }
}
