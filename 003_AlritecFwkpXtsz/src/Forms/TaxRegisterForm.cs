using System;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using log4net;

namespace Alritec.Fwkp.Xtsz.Forms
{
    /// <summary>
    /// 税务注册：把税务机关发给本企业的注册码写入金税卡，由金税卡校验
    /// </summary>
    public class TaxRegisterForm : BaseForm
    {
        private Label lblTaxCode;
        private TextBox txtRegCode;
        private Button btnRegister;
        private Button btnCancel;
        private ILog log = LogUtil.GetLogger<TaxRegisterForm>();

        public TaxRegisterForm()
        {
            InitializeComponent();
            lblTaxCode.Text = "纳税人识别号：" + TaxCardInstance.TaxCode;
        }

        private void InitializeComponent()
        {
            lblTaxCode = new Label { Location = new Point(20, 20), Size = new Size(360, 20) };
            Label lblRegCode = new Label { Text = "注册码：", Location = new Point(20, 56), Size = new Size(70, 20) };
            txtRegCode = new TextBox { Name = "txtRegCode", Location = new Point(90, 53), Size = new Size(290, 21) };
            btnRegister = new Button { Name = "btnRegister", Text = "注册", Location = new Point(210, 100), Size = new Size(80, 26) };
            btnCancel = new Button { Name = "btnCancel", Text = "取消", Location = new Point(300, 100), Size = new Size(80, 26) };
            btnRegister.Click += new EventHandler(btnRegister_Click);
            btnCancel.Click += (sender, e) => Close();
            Controls.AddRange(new Control[] { lblTaxCode, lblRegCode, txtRegCode, btnRegister, btnCancel });
            AcceptButton = btnRegister;
            ClientSize = new Size(400, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Name = "TaxRegisterForm";
            Text = "税务注册";
        }

        /// <summary>
        /// 显示注册窗口，直到注册成功或取消
        /// </summary>
        public void Register()
        {
            ShowDialog();
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            string code = txtRegCode.Text.Trim();
            if (code == "")
            {
                MessageBoxHelper.Show("请输入注册码！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                txtRegCode.Focus();
                return;
            }
            TaxCard card = TaxCardInstance;
            card.Register(code);
            if (card.RetCode != 0)
            {
                log.Error("税务注册失败：" + card.ErrCode);
                MessageBoxHelper.Show("税务注册失败，错误代码：" + card.ErrCode, "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            MessageBoxHelper.Show("税务注册成功！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            Close();
        }
    }
}
