/*
 * Stand-in for the host platform members that the MakeInv library (001) calls and no other part
 * did, written for this project (the rest of the host is in Plugin.cs, Util.cs, Dao.cs, Fptk.cs,
 * Fplygl.cs ...):
 * - TaxCardFactory.CardType: the kind of device the factory opens (the stand-in has one card).
 * - ServiceFactory.ClearService: forgets every registered service of the plug-ins; the host's own
 *   (e-mail export settings, goods coding, saving an invoice as an image, customer library ...) stay.
 * - ToolUtil.LoadPlugInSql: runs a plug-in's SQL script on Host.db; a script that is not there is
 *   logged and skipped.
 * - AES_Crypt.Decrypt with a fourth argument of another type than PaddingMode (the library's
 *   helper passes a byte array there): PKCS7 padding.
 * - RegFileInfo: a registration file; the stand-in holds no registration key, so it verifies none.
 * - PubService (Alritec.Framework.MainForm.UpDown): the upload of issued invoices to the tax bureau
 *   and the download of their results: each call posts its arguments, with the card's tax code, to
 *   UpDown/<method> on the server the setting TaxServerUrl names (HttpsSender):
 *   <PubService><NSRSBH/><Arg/>...</PubService>; the server answers <PubService><Code/><Mess/>
 *   <Body/></PubService> (stubs/TaxServer/MakeInv.cs). The batch calls give { the answer }, the
 *   single ones { Code is 0000, Code, Mess }; a server that cannot be reached or refuses gives the
 *   sender's code (777, 250) as Code.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Alritec.Framework.Dao;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Registry;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;

namespace Alritec.Framework.Plugin.Core
{
    public static partial class TaxCardFactory
    {
        public static CTaxCardType CardType { get; set; }
    }
}

namespace Alritec.Framework.Plugin.Core.Service
{
    public static partial class ServiceFactory
    {
        public static void ClearService()
        {
            foreach (string id in services.Keys.Where(id => services[id].GetType().Assembly != typeof(ServiceFactory).Assembly).ToList())
            {
                services.Remove(id);
            }
        }
    }
}

namespace Alritec.Framework.Plugin.Core.Util
{
    public static partial class ToolUtil
    {
        public static void LoadPlugInSql(string path)
        {
            if (!File.Exists(path))
            {
                LogUtil.GetLogger("ToolUtil").Error("LoadPlugInSql: no script " + path);
                return;
            }
            BaseDAOFactory.GetBaseDAOSQLite().updateSQL(File.ReadAllText(path), null);
        }
    }
}

namespace Alritec.Framework.Plugin.Core.Crypto
{
    public static partial class AES_Crypt
    {
        public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv, object padding)
        {
            return Decrypt(data, key, iv, padding as PaddingMode?);
        }
    }
}

namespace Alritec.Framework.Plugin.Core.Registry
{
    public class RegFileInfo
    {
        public Register Content { get; } = new Register();

        /// <summary>Whether the file's registration verifies: never, the stand-in holds no key.</summary>
        public bool IsChecked => false;

        /// <summary>The registration file of that name (under the current directory); null when there is none.</summary>
        public static RegFileInfo Read(string name)
        {
            return File.Exists(name) ? new RegFileInfo() : null;
        }
    }
}

namespace Alritec.Framework.MainForm.UpDown
{
    public class PubService
    {
        public object UploadFPInPatch2(object[] param) => new object[] { Post("UploadFPInPatch2", param) };

        public object DownloadFPInPatch2(object[] param) => new object[] { Post("DownloadFPInPatch2", param) };

        public object UploadFPBySingle2(object[] param) => Single("UploadFPBySingle2", param);

        public object DownloadFPBySingle2(object[] param) => Single("DownloadFPBySingle2", param);

        static object Single(string method, object[] param)
        {
            XmlDocument answer = Post(method, param);
            string code = answer.SelectSingleNode("PubService/Code").InnerText;
            return new object[] { code == "0000", code, answer.SelectSingleNode("PubService/Mess").InnerText };
        }

        static XmlDocument Post(string method, object[] param)
        {
            StringBuilder request = new StringBuilder("<PubService><NSRSBH>" + SecurityElement.Escape(TaxCardFactory.CreateTaxCard().TaxCode) + "</NSRSBH>");
            foreach (object arg in param)
            {
                request.Append("<Arg>" + SecurityElement.Escape(Convert.ToString(arg)) + "</Arg>");
            }
            string reply = "";
            int code = HttpsSender.SendMsg("UpDown/" + method, request.Append("</PubService>").ToString(), ref reply);
            XmlDocument answer = new XmlDocument();
            answer.LoadXml(code == 0 ? reply : "<PubService><Code>" + code + "</Code><Mess>" + SecurityElement.Escape(reply) + "</Mess><Body /></PubService>");
            return answer;
        }
    }
}
