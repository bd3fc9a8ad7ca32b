/*
 * Lets the user pick one backup connection string and three device-reading options, and saves them
 * to the settings. On load, the combo box is filled from the string values under a registry key,
 * the saved string is selected, and a saved number is split into bits for the three check boxes.
 * Saving reverses this: the chosen item and the summed bits are written back, then the dialog
 * closes. Nothing is saved unless an item is selected, and the exit button closes without writing.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Fwkp.Fptk.Properties;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;


namespace Alritec.Fwkp.Fptk.Form
{
    public class QiangSet : BaseForm
    {
        private IContainer components = null;
        private XmlComponentLoader xmlComponentLoader1;
        private AlritecBTN btn_set;
        private AlritecBTN btn_exit;
        private AlritecCMB cmbBeiyongStr;
        private AlritecCHK cbN50;
        private AlritecCHK cbN56;
        private AlritecCHK cbN90;

        /// <summary>
        /// 设置强行读库参数窗体构造函数
        /// </summary>
        public QiangSet()
        {
            InitializeComponent();
        }

        private void QiangSet_Load(object sender, EventArgs e)
        {
            //获取全部存储BeiyongStr的注册表中的子键 设置CMB
            using (Microsoft.Win32.RegistryKey pSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Resources.SetReg_Connect))
            {
            // A missing key leaves the combo box with whatever items the layout gave it.
            if (pSubKey != null)
            {
                string[] valuenames = pSubKey.GetValueNames();
                cmbBeiyongStr.Items.Clear();
                foreach (string valuename in valuenames)
                {
                    // Each value is cast straight to string, so a non-string value under the key
                    // throws here.
                    string str = (string)pSubKey.GetValue(valuename);
                    cmbBeiyongStr.Items.Add(str);
                }
            }
            }

            //获取配置参数的CMB中应当显示哪条记录
            string selectstr = PropertyUtil.GetValue(Resources.SetReg_BeiyongSelect);
            if ((selectstr != null && selectstr != "") && cmbBeiyongStr.Items.Count > 0)
            {
                int icmbitems = cmbBeiyongStr.Items.Count;
                // The loop does not stop at a match, so with duplicate entries the last one is
                // selected. If nothing matches, the selection is left as it was.
                for (int i = 0; i < icmbitems; i++)
                {
                    if (cmbBeiyongStr.Items[i].ToString().Equals(selectstr))
                    {
                        cmbBeiyongStr.SelectedIndex = i;
                    }
                }
            }
            // Set after the items are loaded, so the user can only choose a listed entry and
            // cannot type a new one.
            cmbBeiyongStr.DropDownStyle = ComboBoxStyle.DropDownList;

            //强读设备需要的总连接数 通过位数控制状态
            string numstr = PropertyUtil.GetValue(Resources.SetReg_QiangDuN);
            int n = 0;
            // Bits map 4 to cbN50, 2 to cbN56 and 1 to cbN90. A stored "5" checks cbN50 and cbN90
            // and clears cbN56. A value that does not parse leaves the boxes as the layout set
            // them.
            if (int.TryParse(numstr, out n))
            {
                if ((n & 4) > 0)
                {
                    cbN50.Checked = true;
                }
                else
                {
                    cbN50.Checked = false;
                }
                if ((n & 2) > 0)
                {
                    cbN56.Checked = true;
                }
                else
                {
                    cbN56.Checked = false;
                }
                if ((n & 1) > 0)
                {
                    cbN90.Checked = true;
                }
                else
                {
                    cbN90.Checked = false;
                }
            }
        }

        private void btn_set_Click(object sender, EventArgs e)
        {
            //判断cmb有没有值 保存cmb值
            string strBeiyongSelect = "";
            // Without a selection neither setting is written, so check box changes are lost as
            // well.
            if (cmbBeiyongStr.SelectedItem != null)
            {
                strBeiyongSelect = cmbBeiyongStr.SelectedItem.ToString();
            }
            else
            {
                MessageManager.ShowMsgBox(Resources.isNotSelected);//"未选择配置!\n未修改设置！"
                return;
            }
            PropertyUtil.SetValue(Resources.SetReg_BeiyongSelect, strBeiyongSelect);

            //保存cb值
            int QiangqiuN = 0;
            // Builds the same bit layout that the load handler reads back. For example, cbN50 and
            // cbN56 checked give 6.
            if (cbN50.Checked)
            {
                QiangqiuN += 4;
            }
            if (cbN56.Checked)
            {
                QiangqiuN += 2;
            }
            if (cbN90.Checked)
            {
                QiangqiuN = QiangqiuN + 1;
            }
            PropertyUtil.SetValue(Resources.SetReg_QiangDuN, QiangqiuN.ToString());

            // Reached only after both values have been saved.
            this.Close();
        }

        private void btn_exit_Click(object sender, EventArgs e)
        {
            // Closes without writing anything, so every change made in the dialog is discarded.
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeDesigner()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(QiangSet));
            this.xmlComponentLoader1 = new XmlComponentLoader();
            this.SuspendLayout();
            this.xmlComponentLoader1.BackColor = Color.Transparent;
            this.xmlComponentLoader1.Dock = DockStyle.Fill;
            this.xmlComponentLoader1.Location = new Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new Size(484, 332);
            this.xmlComponentLoader1.TabIndex = 0;
            this.xmlComponentLoader1.Text = "强行读库设置";
            // The layout path is relative, so it resolves against the current working directory.
            // The names looked up in InitializeComponent must exist in that XML.
            this.xmlComponentLoader1.XMLPath = @"..\Config\Components\Alritec.Fwkp.Fptk.QiangSet.xml";
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(484, 332);
            this.Controls.Add(this.xmlComponentLoader1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "QiangSet";
            this.Text = "强行读库设置";
            // The load handler is attached here, so it runs after InitializeComponent has fetched
            // the controls and before the dialog is first shown.
            this.Load += new EventHandler(QiangSet_Load);
            this.ResumeLayout(false);
        }

        private void InitializeComponent()
        {
            InitializeDesigner();
            btn_set = xmlComponentLoader1.GetControlByName<AlritecBTN>("btn_set");
            btn_exit = xmlComponentLoader1.GetControlByName<AlritecBTN>("btn_exit");
            cmbBeiyongStr = xmlComponentLoader1.GetControlByName<AlritecCMB>("cmbBeiyongStr");
            cbN50 = xmlComponentLoader1.GetControlByName<AlritecCHK>("cbN50");
            cbN56 = xmlComponentLoader1.GetControlByName<AlritecCHK>("cbN56");
            cbN90 = xmlComponentLoader1.GetControlByName<AlritecCHK>("cbN90");
            btn_set.Click += new EventHandler(btn_set_Click);
            btn_exit.Click += new EventHandler(btn_exit_Click);
        }

    }
}
