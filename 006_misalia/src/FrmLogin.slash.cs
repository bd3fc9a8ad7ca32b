using DevComponents.DotNetBar;

using System;
using System.Text;
using System.Net.Mail;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Security.Permissions;
using log4net;
using Apache.NMS;
using Apache.NMS.ActiveMQ;

namespace misalia
{
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]

    public partial class FrmLogin : System.Windows.Forms.Form
    {
        private void txtDm_TextChanged(object sender, EventArgs e)
        {
            Regex reg = new Regex("^[0-9a-zA-Z]");
            string content = txtDm.Text;
            StringBuilder sb = new StringBuilder();
            if (reg.IsMatch(content)) return;
            for (int i = 0; i < content.Length; i++)
            {
                if (reg.IsMatch(content[i].ToString()))
                {
                    sb.Append(content[i]);
                }
            }
            txtDm.Text = sb.ToString();
            txtDm.SelectionStart = txtDm.Text.Length;
        }
        private void txtMm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyValue == 13) sysLogin();
        }
        private static bool RemoteCertificateValidate(object sender, object cert, object chain, SslPolicyErrors error)
        {
            if ((string)ClsPublic.Pub_Protocol == "Https")
            {
                if (ClsPublic.Pub_Protocol_Flag == true) return true;
                X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindBySubjectName, SitXml.GetVerifyPeerDefault(), false);
                if (collection.Count == 0 || collection[0].NotAfter < DateTime.Now)
                {
                    X509Certificate2 x509 = new X509Certificate2((X509Certificate)cert);
                    store.Remove(x509);
                    store.Add(x509);
                }
                store.Close();

                ClsPublic.Pub_Protocol_Flag = true;
                return true;
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
