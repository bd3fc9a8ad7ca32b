/*
 * Builds a fixed-size dialog whose controls come from an XML layout loaded at runtime. It then
 * looks up the tab pages, labels, panels and rich-text boxes in that layout by name and keeps them
 * in fields. The constructor runs the designer setup, then fetches the controls, then picks the
 * window title from its type argument. The lookups need xmlComponentLoader1 to exist with its
 * XMLPath already set, so that order must hold.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using Alritec.FTaxBase;

namespace Alritec.Fwkp.Yccb
{
    public class ReportStatusForm : DockForm
    {
        #region 成员变量

        /// <summary>
        /// 税控卡
        /// </summary>
        TaxCard taxCard = TaxCardFactory.CreateTaxCard();

        /// <summary>
        /// 日志
        /// </summary>
        ILog log= LogUtil.GetLogger<ReportStatusForm>();

        /// <summary>
        /// 用于报道远程接口设备操作的类
        /// </summary>
        RemoteReport rr = new RemoteReport();

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public ReportStatusForm(string type)
        {
            // This must run before the title is chosen, because InitializeComponent sets a
            // placeholder Text that would otherwise overwrite it.
            InitializeControls();

            // Any other type value, null included, gets the PzxzConst.XZ title.
            if (type == PzxzConst.FP_CBPZ)
            {
                this.Text = PzxzConst.PZXZ;
            }
            else
            {
                this.Text = PzxzConst.XZ;
            }
        }

        /// <summary>
        /// 窗体加载
        /// </summary>
        private void Form_Load(object o, EventArgs s)
        {

        }

        /// <summary>
        /// 窗体资源释放
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Nothing in this form assigns components, so it stays null and this check prevents a
            // null dereference on dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The XML loader hosts every visible control; the fields below are taken from it by name
        /// rather than created in code.
        /// </summary>
        private XmlComponentLoader xmlComponentLoader1;
        private TabControlEx tabControlEx1;
        private TabPageEx tabPageEx1;
        private TabPageEx tabPageEx2;
        private TabPageEx tabPageEx3;
        private AlritecLBL alritecLBL1;
        private AlritecLBL alritecLBL2;
        private AlritecLBL alritecLBL3;
        private AlritecPNL alritecPNL1;
        private AlritecPNL alritecPNL2;
        private AlritecPNL alritecPNL3;
        private AlritecPNL alritecPNL4;
        private AlritecPNL alritecPNL5;
        private AlritecPNL alritecPNL6;
        private AlritecRTX alritecRTX1;
        private AlritecRTX alritecRTX2;
        private AlritecRTX alritecRTX3;

        /// <summary>
        /// 初始化程序构造函数
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager m_res = new System.ComponentModel.ComponentResourceManager(typeof(ReportStatusForm));
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(608, 381);
            this.xmlComponentLoader1.TabIndex = 0;
            this.xmlComponentLoader1.XMLPath = "PzxzForm.xml";
            // 
            // ReportStatusForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(608, 381);
            this.Controls.Add(this.xmlComponentLoader1);
            this.Icon = ((System.Drawing.Icon)(m_res.GetObject("$Resources.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "PzxzForm";
            this.Text = "PzxzForm";
            this.ResumeLayout(false);
        }


        /// <summary>
        /// 初始化控件
        /// </summary>
        private void InitializeControls()
        {
            // This creates xmlComponentLoader1 and sets its XMLPath, which every GetControlByName
            // call below relies on.
            InitializeComponent();
            // A fixed dialog border with no minimize or maximize box keeps the window at the 608
            // by 381 client size set in InitializeComponent.
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            //首先通过XMLPath与Name获取控件
            //获得Control
            tabPageEx1 = xmlComponentLoader1.GetControlByName<TabPageEx>(PzxzConst.TAB_PAGE_EX1);
            tabPageEx2 = xmlComponentLoader1.GetControlByName<TabPageEx>(PzxzConst.TAB_PAGE_EX2);
            tabPageEx3 = xmlComponentLoader1.GetControlByName<TabPageEx>(PzxzConst.TAB_PAGE_EX3);

            // Each field holds whatever GetControlByName returns for the name stored in PzxzConst,
            // so renaming a control in the XML layout needs the matching constant changed.
            alritecLBL1 = xmlComponentLoader1.GetControlByName<AlritecLBL>(PzxzConst.ALRITEC_LBL_1);
            alritecLBL2 = xmlComponentLoader1.GetControlByName<AlritecLBL>(PzxzConst.ALRITEC_LBL_2);
            alritecLBL3 = xmlComponentLoader1.GetControlByName<AlritecLBL>(PzxzConst.ALRITEC_LBL_3);

            alritecPNL1 = xmlComponentLoader1.GetControlByName<AlritecPNL>(PzxzConst.ALRITEC_PNL_1);
            alritecPNL2 = xmlComponentLoader1.GetControlByName<AlritecPNL>(PzxzConst.ALRITEC_PNL_2);
            alritecPNL3 = xmlComponentLoader1.GetControlByName<AlritecPNL>(PzxzConst.ALRITEC_PNL_3);
            alritecPNL4 = xmlComponentLoader1.GetControlByName<AlritecPNL>(PzxzConst.ALRITEC_PNL_4);
            alritecPNL5 = xmlComponentLoader1.GetControlByName<AlritecPNL>(PzxzConst.ALRITEC_PNL_5);
            alritecPNL6 = xmlComponentLoader1.GetControlByName<AlritecPNL>(PzxzConst.ALRITEC_PNL_6);

            alritecRTX1 = xmlComponentLoader1.GetControlByName<AlritecRTX>(PzxzConst.ALRITEC_RTX_1);
            alritecRTX2 = xmlComponentLoader1.GetControlByName<AlritecRTX>(PzxzConst.ALRITEC_RTX_2);
            alritecRTX3 = xmlComponentLoader1.GetControlByName<AlritecRTX>(PzxzConst.ALRITEC_RTX_3);

            // The load handler is attached only after all fields are filled, so code in Form_Load
            // can use them.
            this.Load += new EventHandler(Form_Load);
        }

        #endregion

    }
}
