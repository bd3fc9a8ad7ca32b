using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Invoices;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Alritec.Fwkp.Fplygl.Form.WebApply {
    partial class WebApplyInput {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private IContainer components = null;

        protected XmlComponentLoader xmlComponentLoader1;
        private AlritecCMB cmbSelectFP;
        private AlritecLBL llSelectAddress;
        private AlritecLBL lbFPDM;
        private AlritecLBL lbFPKSHM;
        private TextBoxRegex txtFPQSHM;
        private AlritecCMB cmbQYLX;
        private TextBoxRegex txtLXR;
        private AlritecTXT txtLXDH;
        private AlritecRDO rdoispz;
        private AlritecRDO rdoisjz;
        private AlritecLBL lbJFQYTJLS;
        private AlritecPNL flpSelect;
        private AlritecBTN btnSelect;
        private AlritecLBL lbXZDGR;
        private AlritecRTX txtFPNR;
        private AlritecBTN btnConfirm;
        private AlritecBTN btnCancel;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebApplyInput));
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(473, 440);
            this.xmlComponentLoader1.TabIndex = 4;
            this.xmlComponentLoader1.XMLPath = "Alritec.Fwkp.Fplygl.Form.WebApply.WebApplyInput.xml";
            // 
            // WebApplyInput
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScrollMinSize = new System.Drawing.Size(453, 430);
            this.xmlComponentLoader1.AutoScrollMinSize = new System.Drawing.Size(453, 440);
            this.ClientSize = new System.Drawing.Size(473, 440);
            this.Controls.Add(this.xmlComponentLoader1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebApplyInput";
            this.TabText = "WebApplyInput";
            this.Text = "协查信息录入";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        private void InitUI() {

            this.InitializeComponent();

            this.cmbSelectFP = this.xmlComponentLoader1.GetControlByName<AlritecCMB>("cmbSelectFP");
            this.llSelectAddress = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("llSelectAddress");
            this.lbFPDM = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lbFPDM");
            this.lbFPKSHM = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lbFPKSHM");
            this.txtFPQSHM = this.xmlComponentLoader1.GetControlByName<TextBoxRegex>("txtFPQSHM");
            this.cmbQYLX = this.xmlComponentLoader1.GetControlByName<AlritecCMB>("cmbQYLX");
            this.txtLXR = this.xmlComponentLoader1.GetControlByName<TextBoxRegex>("txtLXR");
            this.txtLXDH = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("txtLXDH");
            this.rdoispz = this.xmlComponentLoader1.GetControlByName<AlritecRDO>("rdoispz");
            this.rdoisjz = this.xmlComponentLoader1.GetControlByName<AlritecRDO>("rdoisjz");
            this.lbJFQYTJLS = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lbJFQYTJLS");
            this.flpSelect = this.xmlComponentLoader1.GetControlByName<AlritecPNL>("flpSelect");
            this.btnSelect = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnSelect");
            this.lbXZDGR = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lbXZDGR");
            this.txtFPNR = this.xmlComponentLoader1.GetControlByName<AlritecRTX>("txtFPNR");
            this.btnConfirm = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnConfirm");
            this.btnCancel = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnCancel");

            this.cmbSelectFP.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbQYLX.DropDownStyle = ComboBoxStyle.DropDownList;

            this.cmbSelectFP.SelectedIndexChanged += this.cmbSelectFP_SelectedIndexChanged;
            this.llSelectAddress.Click += this.llSelectAddress_Click;
            this.llSelectAddress.MouseHover += this.llSelectAddress_MouseHover;
            this.llSelectAddress.MouseLeave += this.llSelectAddress_MouseLeave;
            this.txtLXR.KeyPress += this.txtLXR_KeyPress;
            this.txtLXDH.KeyPress += this.txtLXDH_KeyPress;
            this.txtLXR.TextChanged += this.txtLXR_TextChanged;
            this.txtLXDH.TextChanged += this.txtLXDH_TextChanged;
            this.rdoispz.CheckedChanged += this.rdoispz_CheckedChanged;
            this.rdoisjz.CheckedChanged += this.rdoisjz_CheckedChanged;
            this.lbJFQYTJLS.Click += this.lbJFQYTJLS_Click;
            this.btnSelect.Click += this.btnSelect_Click;
            this.txtFPNR.KeyPress += this.txtFPNR_KeyPress;
            this.txtFPNR.TextChanged += this.txtFPNR_TextChanged;
            this.btnConfirm.Click += this.btnConfirm_Click;
            this.btnCancel.Click += this.btnCancel_Click;

            this.txtLXR.MaxLength = 20;

            this.txtFPQSHM.RegexText = @"^[1-9]{1}([0-9]{0,2})$";
        }

        /// <summary>
        /// 输入正文的键盘输入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtFPNR_KeyPress(object sender, KeyPressEventArgs e) {
            string forbiddenChars = (char)13 + "`|~";

            if (e.KeyChar.ToString().Equals("\b")) {
                e.Handled = false;
            }
            else if (forbiddenChars.Contains(e.KeyChar.ToString())) {  //回车和"`|~"禁止输入
                e.Handled = true;
            }
            else if (System.Text.Encoding.Default.GetBytes(txtFPNR.Text).Length >= 400 && System.Text.Encoding.Default.GetBytes(txtFPNR.SelectedText).Length <= 0) {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 链接文本鼠标离开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void llSelectAddress_MouseLeave(object sender, EventArgs e) {
            llSelectAddress.ForeColor = Color.Blue;
        }

        /// <summary>
        /// 链接文本鼠标进入事件（保证链接文本由蓝色变为红色）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void llSelectAddress_MouseHover(object sender, EventArgs e) {
            llSelectAddress.ForeColor = Color.Red;
        }

        /// <summary>
        /// 联系电话的text 远程直连模式(无服务器端),请求的xml报文使用gb2312格式,因此存入的数据如果超过 20 字节那么在.net framework中会分为2次传出的,由于这2次中某一次可能为汉字是2字节,传到服务器后会乱码,原理同购方地址电话开，为防止上传乱码，限制只能输入20个字节。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtLXDH_TextChanged(object sender, EventArgs e) {
            #region

            int length = 0;
            byte[] bytes = Encoding.Default.GetBytes(txtLXDH.Text);

            if (bytes.Length > 20) {
                int charIndex = 0, byteCount = 0;
                while (byteCount < 20) {
                    int charBytes = Encoding.Default.GetByteCount(txtLXDH.Text[charIndex].ToString());
                    if (charBytes > 1) {
                        if (byteCount + charBytes > 20) {
                            break;
                        }
                        byteCount += charBytes;
                    }
                    else {
                        byteCount++;
                    }
                    charIndex++;
                }

                length = byteCount;
            }
            else {
                length = bytes.Length;
            }
            byte[] result = new byte[length];
            for (int i = 0; i < length; ++i) {
                result[i] = bytes[i];
            }
            txtLXDH.Text = Encoding.Default.GetString(result);
            #endregion
        }

        /// <summary>
        /// 联系人的text 远程直连模式(无服务器端),请求的xml报文使用gb2312格式,因此存入的数据如果超过 20 字节那么在.net framework中会分为2次传出的,由于这2次中某一次可能为汉字是2字节,传到服务器后会乱码,原理同购方地址电话开，为防止上传乱码，限制只能输入20个字节。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtLXR_TextChanged(object sender, EventArgs e) {
            #region 

            int length = 0;

            byte[] bytes = Encoding.Default.GetBytes(txtLXR.Text);
            if (bytes.Length > 20) {
                int charIndex = 0, byteCount = 0;
                while (byteCount < 20) {
                    int charBytes = Encoding.Default.GetByteCount(txtLXR.Text[charIndex].ToString());
                    if (charBytes > 1) {

                        if (byteCount + charBytes > 20) {
                            break;
                        }
                        byteCount += charBytes;
                    }
                    else {
                        byteCount++;
                    }
                    charIndex++;
                }

                length = byteCount;
            }
            else {
                length = bytes.Length;
            }
            byte[] result = new byte[length];
            for (int i = 0; i < length; ++i) {
                result[i] = bytes[i];
            }
            txtLXR.Text = Encoding.Default.GetString(result);

            #endregion
        }

        /// <summary>
        /// 联系电话的键盘输入事件，限制只能输入20个字节。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtLXDH_KeyPress(object sender, KeyPressEventArgs e) {

            if (e.KeyChar.ToString().Equals("\b")) {
                e.Handled = false;
            }
            else if (System.Text.Encoding.Default.GetBytes(txtLXDH.Text).Length >= 20 && System.Text.Encoding.Default.GetBytes(txtLXDH.SelectedText).Length <= 0) {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 联系人的键盘输入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtLXR_KeyPress(object sender, KeyPressEventArgs e) {
            if (e.KeyChar.ToString().Equals("\b")) {
                e.Handled = false;
            }
            else if (System.Text.Encoding.Default.GetBytes(txtLXR.Text).Length >= 20 && System.Text.Encoding.Default.GetBytes(txtLXR.SelectedText).Length <= 0) {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 协查正文textchange，为了解决复制超长字符问题
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtFPNR_TextChanged(object sender, EventArgs e) {
            int selectionStart = txtFPNR.SelectionStart;
            int length = 0;

            byte[] bytes = Encoding.Default.GetBytes(txtFPNR.Text);

            if (bytes.Length > 400) {
                int charIndex = 0, byteCount = 0;
                while (byteCount < 400) {
                    int charBytes = Encoding.Default.GetByteCount(txtFPNR.Text[charIndex].ToString());
                    if (charBytes > 1) {
                        if (byteCount + charBytes > 400) {
                            break;
                        }
                        byteCount += charBytes;
                    }
                    else {
                        byteCount += 1;
                    }
                    charIndex++;
                }
                length = byteCount;
            }
            else {
                length = bytes.Length;
            }
            byte[] result = new byte[length];
            for (int i = 0; i < length; ++i) {
                result[i] = bytes[i];
            }

            txtFPNR.Text = Encoding.Default.GetString(result);
            txtFPNR.SelectionStart = txtFPNR.Text.Length;
            txtFPNR.Select(selectionStart, 0);
        }

        #endregion
    }
}
