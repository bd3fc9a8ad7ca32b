/*
 * Handles the main form's buttons: the first passes fixed connection details to InitTaxCard and
 * shows the XML string it returns in richOutput, while the second toggles IsNeedSuspend.
 */
using System;
using System.IO.Ports;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using Apache.NMS;
using Apache.NMS.ActiveMQ;

namespace misalia
{
    public partial class FrmMain : Form
    {
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void button1_Click(object sender, EventArgs e)
		{
            string xml;
            // The arguments are fixed literals, so pointing at another device or queue means
            // editing this call.
            xml =
                InitTaxCard("192.168.8.48", "9016", "<password>", "","60008008","913300000000000000","1234567890","tcp://192.168.8.248:61616","TCPtoJKSH");

			WriteOutput(this.richOutput, xml);

		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void button2_Click(object sender, EventArgs e)
		{
            // Pausing only flips the flag, and autoEvent is set only when the flag goes back to
            // false.
            IsNeedSuspend = !IsNeedSuspend;

            if (IsNeedSuspend)
                return;

            this.autoEvent.Set();
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
		    if (disposing && (this.components != null))
		    {
		        this.components.Dispose();
		    }
		    base.Dispose(disposing);
		}
		}
}
