/*
 * Lets the operator view and edit the address and port of three endpoints, each typed as one
 * "ip:port" text box. On load the boxes are filled from the shared ClsAddress values. On confirm,
 * each box is split at the colon and checked; the first bad one is reported and nothing is stored.
 * SetIp and SetPort then compare every part with ClsAddress and,
 * only where it differs, write the XML element through ClsPublic.xmlAdaptor before updating
 * ClsAddress. The stored values are then logged, a success message is shown and the form closes.
 */
using DevComponents.DotNetBar;
using log4net;
using System;
using System.Windows.Forms;
using System.Net;


namespace misalia
{
    /// <summary>
    /// 通讯设置窗体
    /// </summary>
    public partial class FrmSetting : Form
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 通讯设置窗体
        /// </summary>
        public FrmSetting()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 按钮点击事件，关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTc_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 按钮点击时间，确认保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQd_Click(object sender, EventArgs e)
        {
            // Any exception in the splitting or indexing below is only logged with its message; no
            // dialog is shown and the form stays open.
            try
            {
                var ip_zip = "";
                var ip_bip = "";
                var ip_uip = "";

                var port_zport = "";
                var port_bport = "";
                var port_uport = "";

                string[] z_ip_array = txtZdz.Text.Split(':');
                string[] b_ip_array = txtBdz.Text.Split(':');
                string[] u_ip_array = txtUdz.Text.Split(':');

                // Each box is checked before anything is stored; the first bad one is named and
                // nothing is saved.
                string[][] pars = { z_ip_array, b_ip_array, u_ip_array };
                string[] infos = { "指挥模块", "布控模块", "预览模块" };
                for (int i = 0; i < pars.Length; i++)
                {
                    int nRet = CheckValid(pars[i]);
                    if (nRet != 0)
                    {
                        ShowMsg(nRet, infos[i]);
                        return;
                    }
                }

                ip_zip = z_ip_array[0];
                port_zport = z_ip_array[1];

                ip_bip = b_ip_array[0];
                port_bport = b_ip_array[1];

                ip_uip = u_ip_array[0];
                port_uport = u_ip_array[1];

                // IPs are stored before ports, and each setter shows its own errors and then
                // rethrows them, so no success is reported after a failure.
                SetIp(ip_zip, ip_bip, ip_uip);
                SetPort(port_zport, port_bport, port_uport);

                // Logs the values read back from ClsAddress, which hold whatever the setters
                // stored.
                FrmSetting.log.Info("设置:" +
                    "ip_zip:" + ClsAddress.Zip + "," +
                    "port_zport:" + ClsAddress.Zport + "," +
                    "ip_bip:" + ClsAddress.Bip + "," +
                    "port_bport:" + ClsAddress.Bport + "," +
                    "ip_uip:" + ClsAddress.Uip + "," +
                    "port_uport:" + ClsAddress.Uport);

                MessageBox.Show("设置成功", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Close();
            }
            catch (Exception ex)
            {
                FrmSetting.log.Error(ex.Message);
            }
        }

        /// <summary>
        /// 检测IP地址和端口格式
        /// </summary>
        /// <param name="pars">检测参数</param>
        /// <returns>0正确，1格式错误，2IP地址错误，3端口错误</returns>
        private int CheckValid(string[] pars)
        {
            string ip;
            string port;

            if (pars.Length != 2)
                return 1;

            ip = pars[0];
            port = pars[1];

            try
            {
                IPAddress ip_addr;

                // Empty text, or text that IPAddress.TryParse rejects such as "abc", returns 2.
                if (ip.Length <= 0 || !IPAddress.TryParse(ip, out ip_addr))
                {
                    return 2;
                }
            }
            catch (Exception)
            {
                return 2;
            }

            try
            {
                var i_port = Convert.ToInt32(port);
                if (!(i_port > 0))
                    return 3;
            }
            catch (Exception)
            {
                return 3;
            }

            return 0;
        }

        /// <summary>
        /// 显示状态
        /// </summary>
        /// <param name="nRet">输入状态号</param>
        /// <param name="info">状态号信息</param>
        private void ShowMsg(int nRet,string info)
        {
            // Code 0 or any unknown code shows nothing; info names the field and is put before the
            // warning text.
            switch (nRet)
            {
                case 1:
                    MessageBox.Show(info + "格式错误", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                case 2:
                    MessageBox.Show(info + "的IP地址格式错误", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case 3:
                    MessageBox.Show(info + "的端口格式错误", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 窗体加载方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmSetting_Load(object sender, EventArgs e)
        {
            // Shows each stored IP and port joined by a colon, the same form btnQd_Click later
            // splits.
            txtZdz.Text = ClsAddress.Zip + ":" + ClsAddress.Zport;
            txtBdz.Text = ClsAddress.Bip + ":" + ClsAddress.Bport;
            txtUdz.Text = ClsAddress.Uip + ":" + ClsAddress.Uport;
        }
        /// <summary>
        /// 设置Ip
        /// </summary>
        /// <param name="zip">指挥机Ip</param>
        /// <param name="bip">布控机Ip</param>
        /// <param name="uip">预览机Ip</param>
        private void SetIp(string zip,string bip,string uip)
        {
            try
            {
                // Only a changed value is written, first to the XML element and then to the shared
                // ClsAddress field, so both stay in step; an unchanged IP causes no write.
                if (ClsAddress.Zip != zip)
                {
                    ClsPublic.xmlAdaptor.SetElementValue("配置Pub_Address/配置IP主站主IP", zip);
                    ClsAddress.Zip = zip;
                }

                if (ClsAddress.Bip != bip)
                {
                    ClsPublic.xmlAdaptor.SetElementValue("配置Pub_Address/配置IP应答机主IP", bip);
                    ClsAddress.Bip = bip;
                }

                if (ClsAddress.Uip != uip)
                {
                    ClsPublic.xmlAdaptor.SetElementValue("配置Pub_Address/配置IP视频转发主IP", uip);
                    ClsAddress.Uip = uip;
                }
            }
            catch (Exception ex)
            {
                // Shows the full exception text; any IP written before the failure stays saved.
                MessageBox.Show(null, ex.ToString(), "");
                throw;
            }
        }


        /// <summary>
        /// 设置端口号
        /// </summary>
        /// <param name="zport">指挥机端口</param>
        /// <param name="bport">布控机端口</param>
        /// <param name="uport">预览机端口</param>
        private void SetPort(string zport,string bport,string uport)
        {
            try
            {
                // int.Parse turns the text into the int that ClsAddress holds, so "080" equals a
                // stored 80 and is not rewritten, while a changed port reaches the XML as raw
                // text. Non-numeric text throws and is caught below, after any earlier port has
                // been saved.
                if(ClsAddress.Zport != int.Parse(zport))
                {
                    ClsPublic.xmlAdaptor.SetElementValue("配置Pub_Address/配置IP主站主端口", zport);
                    ClsAddress.Zport = int.Parse(zport);
                }

                if (ClsAddress.Bport != int.Parse(bport))
                {
                    ClsPublic.xmlAdaptor.SetElementValue("配置Pub_Address/配置IP应答机主端口", bport);
                    ClsAddress.Bport = int.Parse(bport);
                }

                if (ClsAddress.Uport != int.Parse(uport))
                {
                    ClsPublic.xmlAdaptor.SetElementValue("配置Pub_Address/配置IP视频转发主端口", uport);
                    ClsAddress.Uport = int.Parse(uport);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(null, ex.ToString(), "");
                throw;
            }
        }

        //关闭窗口的时候自动释放资源，防止内存泄漏
        protected override void Dispose(bool disposing)
        {
            // components holds the designer-created components and is disposed only when called
            // with disposing true, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
