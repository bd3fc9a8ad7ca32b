/*
 * Shows a fixed dialog whose layout comes from an XML file, where the user picks a tax device and
 * an invoice type with option controls. The constructor runs InitUI, which builds the loader,
 * fetches each control from the loaded layout by name, sets the default selections and only then
 * wires the CheckedChanged handlers. Each handler copies its control's Checked state into a
 * matching bool field. GetDeviceType and InvTypeByteToStr read only those fields, never the
 * controls, so a caller can read the choice after the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;

namespace Alritec.Fwkp.Fplygl.Form.Medium
{
    /// <summary>
    /// 选择介质和发票类型窗体
    /// </summary>
    public class ChooseMediumInvtype : DockForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Hosts the layout read from the XML path set in InitializeComponent; every option control
        /// and button below is taken from it rather than created in code.
        /// </summary>
        protected XmlComponentLoader xmlComponentLoader1;
        /// <summary>
        /// 报税盘
        /// </summary>
        protected AlritecRDO rbt_BSP;
        /// <summary>
        /// 金税盘
        /// </summary>
        protected AlritecRDO rbt_JSP;
        /// <summary>
        /// 增值增票
        /// </summary>
        protected AlritecRDO rbt_ZZZP;
        /// <summary>
        /// 机动车电子
        /// </summary>
        protected AlritecRDO rbt_JDCDZJS;
        /// <summary>
        /// 货运增票
        /// </summary>
        protected AlritecRDO rbt_HY;
        /// <summary>
        /// 取消
        /// </summary>
        protected AlritecBTN btn_Cancel;
        /// <summary>
        /// 确定
        /// </summary>
        protected AlritecBTN btn_Confirm;

        /// <summary>
        /// Device flags mirror rbt_JSP and rbt_BSP through the CheckedChanged handlers, and
        /// GetDeviceType reads only these.
        /// </summary>
        protected bool isJinshuipan;
        protected bool isBaoshuipan;

        /// <summary>
        /// Invoice-type flags mirror rbt_ZZZP, rbt_HY and rbt_JDCDZJS, and InvTypeByteToStr tests
        /// them in that order.
        /// </summary>
        protected bool isZZZP;
        protected bool isJDC;
        protected bool isHYZP;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on an explicit Dispose call, not from the
            // finalizer path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseMediumInvtype));
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "form";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(343, 412);
            this.xmlComponentLoader1.TabIndex = 2;
            this.xmlComponentLoader1.XMLPath = "Fplygl/Form/Medium/ChooseMediumInvtype.xml";
            // 
            // ChooseMediumInvtype
            // 
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(343, 412);
            this.Controls.Add(this.xmlComponentLoader1);
            this.Name = "ChooseMediumInvtype";
            this.TabText = "ChooseMediumInvtype";
            this.Text = "选择发票类型";
            this.ResumeLayout(false);

        }

        #endregion

        #region 初始化界面
        /// <summary>
        /// 得到组件配置信息并写入缓存;加载控件事件处理程序;设置界面控件初始值
        /// </summary>
        private void InitUI()
        {
            // Must run first, because the loader is created and given its XML path here, and every
            // lookup below depends on it.
            this.InitializeComponent();

            //窗体控件初始化
            this.rbt_JSP = xmlComponentLoader1.GetControlByName<AlritecRDO>("rbt_JSP");
            // Each lookup string must equal the control's name in ChooseMediumInvtype.xml, or the
            // field will not receive that control.
            this.rbt_BSP = xmlComponentLoader1.GetControlByName<AlritecRDO>("rbt_BSP");
            this.rbt_ZZZP = xmlComponentLoader1.GetControlByName<AlritecRDO>("rbt_ZZZP");
            this.rbt_JDCDZJS = xmlComponentLoader1.GetControlByName<AlritecRDO>("rbt_JDCDZJS");
            this.rbt_HY = xmlComponentLoader1.GetControlByName<AlritecRDO>("rbt_HY");
            btn_Confirm = xmlComponentLoader1.GetControlByName<AlritecBTN>("btn_Confirm");
            btn_Cancel = xmlComponentLoader1.GetControlByName<AlritecBTN>("btn_Cancel");

            //窗口初始值
            this.rbt_JSP.Checked = true;
            // Flags are set by hand next to Checked because no handler is attached yet, so these
            // Checked assignments cannot update the flags themselves.
            this.isJinshuipan = true;
            this.rbt_BSP.Checked = false;
            this.isBaoshuipan = false;

            // The default invoice type is 增值增票, so InvTypeByteToStr gives 0 until the user changes
            // it.
            this.rbt_ZZZP.Checked = true;
            this.isZZZP = true;
            this.rbt_JDCDZJS.Checked = false;
            this.isJDC = false;
            this.rbt_HY.Checked = false;
            this.isHYZP = false;

            //事件添加
            this.rbt_JSP.CheckedChanged += new EventHandler(rbt_JSP_CheckedChanged);
            this.rbt_BSP.CheckedChanged += new EventHandler(rbt_BSP_CheckedChanged);

            // Each invoice-type control gets its own handler, and a handler writes only its own
            // flag, so another flag changes only when its own control raises CheckedChanged.
            this.rbt_ZZZP.CheckedChanged += new EventHandler(rbt_ZZZP_CheckedChanged);
            this.rbt_JDCDZJS.CheckedChanged += new EventHandler(rbt_JDCDZJS_CheckedChanged);
            this.rbt_HY.CheckedChanged += new EventHandler(rbt_HY_CheckedChanged);
        }
        #endregion

        /// <summary>
        /// Presets the same defaults that InitUI applies, so the flags already hold 金税盘 and 增值增票
        /// before the layout is loaded.
        /// </summary>
        public ChooseMediumInvtype()
        {
            this.components = null;

            this.isJinshuipan = true;
            this.isBaoshuipan = false;

            this.isZZZP = true;
            this.isJDC = false;
            this.isHYZP = false;

            InitUI();
        }

        /// <summary>
        /// 根据界面选择的发票介质类型，返回相应的介质类型值
        /// </summary>
        /// <returns></returns>
        public string GetDeviceType()
        {
            // 金税盘 is tested first, so it wins if both flags are ever true; with neither flag set
            // the result still falls back to "3".
            if (isJinshuipan == true)
            {
                return "3";
            }
            else if (isBaoshuipan == true)
            {
                return "7";
            }
            else
            {
                //默认选择金税盘
                return "3";
            }
        }

        /// <summary>
        /// 根据发票类型的界面选择，返回相应的发票类型值
        /// </summary>
        /// <returns></returns>
        public int InvTypeByteToStr()
        {
            // The first true flag in the order 增值增票, 货运增票, 机动车电子 decides, and with none set the
            // result is 0, the same as 增值增票; for example, isZZZP false, isHYZP true and isJDC true
            // returns 11.
            if (this.isZZZP == true)
            {
                return 0;
            }
            else if (this.isHYZP == true)
            {
                return 11;
            }
            else if (this.isJDC == true)
            {
                return 12;
            }
            else
            {
                return 0;
            }
        }         

        #region  控件处理事件

        /// <summary>
        /// 金税盘按键事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbt_JSP_CheckedChanged(object sender, EventArgs e)
        {
            // Copies the current Checked value instead of setting true, so the flag also clears
            // when the event fires for a deselection.
            this.isJinshuipan = this.rbt_JSP.Checked;
        }

        /// <summary>
        /// 报税盘按键事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbt_BSP_CheckedChanged(object sender, EventArgs e)
        {
            this.isBaoshuipan = this.rbt_BSP.Checked;
        }

        /// <summary>
        /// 增值增票按键事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbt_ZZZP_CheckedChanged(object sender, EventArgs e)
        {
            this.isZZZP = this.rbt_ZZZP.Checked;
        }

        /// <summary>
        /// 机动车电子按键事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbt_JDCDZJS_CheckedChanged(object sender, EventArgs e)
        {
            this.isJDC = this.rbt_JDCDZJS.Checked;
        }

        /// <summary>
        /// 货运增票按键事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbt_HY_CheckedChanged(object sender, EventArgs e)
        {
            this.isHYZP = this.rbt_HY.Checked;
        }
        #endregion
    }
}
