/*
 * Builds the outgoing request text and turns reply text back into objects. Both BuildReqPara
 * overloads fill a PackageInfo from the ClsTaxpayer fields, attach an envelope and an empty
 * ContentControl, serialize the whole ClsReqPara to JSON, and then Base64-encode it twice. The
 * parameterless overload builds its own envelope and uses GetAddr for the address field. The
 * Get*Para methods hand reply text to ClsJsonTools. Every public method catches its exceptions and
 * returns an empty string or null instead of throwing.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Security.Cryptography;
using log4net;
using System.Runtime.CompilerServices;

namespace misalia
{
    class ClsPackage
    {
        //日志打印
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 构建待发送报文
        /// </summary>
        /// <param name="envelopInfo"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String BuildReqPara(object envelopInfo)
        {
            try
            {
                //构建报文对象  
                ClsReqPara para = new ClsReqPara();
                // The argument must be an EnvelopInfo or null; any other type throws here, and the
                // method then returns an empty string.
                para.EnvelopInfo = (EnvelopInfo)envelopInfo;
                ContentControl cc = new ContentControl();
                para.ContentControl = cc;
                //构建申报报文对象 
                PackageInfo package = new PackageInfo();
                package.Nsrsbh = ClsTaxpayer.Sh;
                package.Kpr_dm = ClsTaxpayer.StrKPRDM;
                package.Kpr_dh = ClsTaxpayer.StrKPRDM;
                package.Kpr_mm = ClsSecurity.GetMD5Value(ClsTaxpayer.Pass);
                //连接主体对象
                para.PackageInfo = package;

                //将全套对象序列化成json
                String resJson = ClsJsonTools.ObjectToJson(para);

                //转换为字节流
                byte[] resore = System.Text.Encoding.UTF8.GetBytes(resJson);
                String resBase64 = Convert.ToBase64String(resore);

                //转码 Default=》base64
                byte[] sendString = System.Text.Encoding.Default.GetBytes(resBase64);
                // Base64 text is ASCII, so this second pass encodes those characters again: JSON
                // "{}" gives "e30=" after the first pass and "ZTMwPQ==" after this one.
                String base64Str = Convert.ToBase64String(sendString);

                //返回发送报文
                return base64Str;
            }
            catch (Exception su)
            {
                log.Info("构建报文异常：" + su.Message   );
                // An empty string, not null, tells callers that building failed.
                return "";
            }
            
        }
        /// <summary>
        /// 构建待发送报文
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String BuildReqPara()
        {
            try
            {
                //构建报文对象  
                ClsReqPara para = new ClsReqPara();
                //构建申报报文对象 
                PackageInfo package = new PackageInfo();
                package.Nsrsbh = ClsTaxpayer.Sh;
                package.Kpr_dm = ClsTaxpayer.StrKPRDM;
                package.Kpr_dh = ClsTaxpayer.StrKPRDM;
                package.Kpr_mm = ClsSecurity.GetMD5Value(ClsTaxpayer.Pass);
                package.Cert = "";
                ContentControl cc = new ContentControl();
                para.ContentControl = cc;
                //连接主体对象
                para.PackageInfo = package;
                EnvelopInfo eIp = new EnvelopInfo();
                eIp.nsrsbh = ClsTaxpayer.Sh;
                eIp.jqm = ClsTaxpayer.Jqm;
                // This is empty when the certificate lookup or parsing fails, and the request is
                // still built with that empty value.
                eIp.c_s_l = GetAddr();
                eIp.qd_bs = "1.0.0";
                eIp.kpr_dm = ClsTaxpayer.StrKPRDM;

                para.EnvelopInfo = eIp;
                //将全套对象序列化成json
                String resJson = ClsJsonTools.ObjectToJson(para);

                //转换为字节流
                byte[] resore = System.Text.Encoding.UTF8.GetBytes(resJson);
                String resBase64 = Convert.ToBase64String(resore);

                //转码 Default=》base64
                byte[] sendString = System.Text.Encoding.Default.GetBytes(resBase64);
                String base64Str = Convert.ToBase64String(sendString);

                //返回发送报文
                return base64Str;
            }
            catch (Exception suu)
            {
                log.Info("构建报文异常：" + suu.Message);
                return "";
            }
        }
        /// <summary>
        /// 根据证书颁发者信息获取地址标识
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String GetAddr()
        {
            String s = "";
            try
            {
                // Any exception here, such as one from a failed lookup by taxpayer number, leads
                // to the empty result below.
                ClsCert cert = ClsSecurity.pubCertMap[ClsTaxpayer.Sh];
                s = cert.IssuerName;
                // This upper-cases every lowercase "ou" wherever it appears, including inside
                // attribute values.
                s = s.Replace("ou", "OU");
                // Splitting on '=' alone leaves each piece holding one value followed by the next
                // attribute's name. Pieces 5 and 1 are trimmed and joined around a fixed host
                // suffix. Fewer than six pieces throws IndexOutOfRangeException, which is caught
                // below.
                String[] ssArray = s.Split(new char[] { '=' });
                String ou = ssArray[5].Trim() + @".tjsat.gov.cn-" + ssArray[1].Trim();
                return ou;
            }
            catch (Exception e)
            {
                log.Info("获取地址标识异常：" + e.Message);
                return "";
            }
        }
        /// <summary>
        /// 将返回报文转换成实体
        /// </summary>
        /// <param name="resStr"></param>
        /// <returns></returns>
        public static ClsResPara GetResPara(Object resStr)
        {
            try
            {
                // Any parsing exception yields null, so callers must check for null before reading
                // the result.
                return ClsJsonTools.JsonToObject(resStr);
            }
            catch (Exception su)
            {
                return null;
            }
        }
        /// <summary>
        /// 将返回报文转换成实体
        /// </summary>
        /// <param name="resStr"></param>
        /// <returns></returns>
        public static ClsResUpdatePara GetResUpdatePara(Object resStr)
        {
            try
            {
                // As above, a failed parse yields null rather than an exception.
                return ClsJsonTools.JsonToUpdateObject(resStr);
            }
            catch (Exception su)
            {
                return null;
            }
        }
        public static ClsResFilePara GetResFilePara(Object resStr)
        {
            try
            {
                // As above, a failed parse yields null rather than an exception.
                return ClsJsonTools.JsonToFileObject(resStr);
            }
            catch (Exception su)
            {
                return null;
            }
        }
    }
}
