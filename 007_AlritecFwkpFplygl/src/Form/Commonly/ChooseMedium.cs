/*
 * Lets the user pick one of two storage-medium device types with a pair of radio buttons, and
 * returns that choice through GetDeviceType after the dialog closes. The constructor builds the
 * XML-driven layout first, then sets the window title and guide group text for the requested
 * operation. Two flags follow the radio buttons through their CheckedChanged handlers, and
 * GetDeviceType maps those flags to a device-type string, falling back to the JSP value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Alritec.Fwkp.Fplygl.Controller.WebExtension;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Data;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.FTaxBase;
using Resources;

namespace Alritec.Fwkp.Fplygl.Form.Commonly
{
    public class ChooseMedium : DockForm
    {
        /// <summary>
        /// Follows rbt_JSP.Checked and starts true, so GetDeviceType yields the JSP type even if
        /// the user never clicks.
        /// </summary>
        private bool jspSelect = true;
        private bool bspSelect = false;
        /// <summary>
        /// These are the two strings GetDeviceType can return; the BSP one is replaced for
        /// allocation, so the same radio choice gives a different value there.
        /// </summary>
        private string jspDeviceType = FPLYGLStringBase.DeviceTypeJSP;
        private string bspDeviceType = FPLYGLStringBase.DeviceTypeBSP;
        private IContainer components = null;
        protected XmlComponentLoader xmlComponentLoader1;
        protected AlritecGRP grp_Guide;
        protected AlritecRDO rbt_BSP;
        protected AlritecRDO rbt_JSP;
        protected AlritecBTN btn_Cancel;
        protected AlritecBTN btn_Confirm;

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="operation"></param>
        public ChooseMedium(OperationType operation)
        {
            // Must run before the switch, because grp_Guide is only looked up from the loaded
            // layout inside Initialize.
            Initialize();
            switch (operation)
            {
                case OperationType.mediumRead:
                    this.Text = FPLYGLStringBase.ChooseMediumText;
                    grp_Guide.Text = FPLYGLStringBase.ChooseMedumGrpGuideReadText;
                    break;
                case OperationType.mediumReturn:
                    this.Text = FPLYGLStringBase.MediumReturnText;
                    grp_Guide.Text = FPLYGLStringBase.ChooseMedumGrpGuideReturnText;
                    break;
                case OperationType.mediumAllocate:
                    this.Text = FPLYGLStringBase.MediumAllocateText;
                    grp_Guide.Text = FPLYGLStringBase.ChooseMedumGrpGuideAllocateText;
                    // Only allocation changes the value returned for the BSP choice; the JSP value
                    // is the same for every operation.
                    bspDeviceType = StringTable.hNs1b1ABIH(1926);
                    break;
                case OperationType.mediumReclaim:
                    this.Text = FPLYGLStringBase.MediumReclaimText;
                    // Reclaim and any unlisted operation reuse the allocation guide text and
                    // differ only in the window title.
                    grp_Guide.Text = FPLYGLStringBase.ChooseMedumGrpGuideAllocateText;
                    break;
                default:
                    this.Text = FPLYGLStringBase.OperationTypeOther;
                    grp_Guide.Text = FPLYGLStringBase.ChooseMedumGrpGuideAllocateText;
                    break;
            }
        }

        #endregion

        #region 获取设备类型

        /// <summary>
        /// 获取设备类型
        /// </summary>
        /// <returns></returns>
        public string GetDeviceType()
        {
            // JSP is tested first, so if both flags were true the JSP type wins.
            if (jspSelect)
            {
                return jspDeviceType;
            }
            else if (bspSelect)
            {
                return bspDeviceType;
            }
            // Reached when neither flag is set, for example between one radio unchecking and the
            // other's handler running.
            return jspDeviceType;
        }

        #endregion

        #region 事件

        #region 选择JSP
        private void rbt_JSP_CheckedChanged(object sender, EventArgs e)
        {
            // Each radio updates only its own flag; switching the selection fires both handlers,
            // which keeps the pair consistent.
            jspSelect = rbt_JSP.Checked;
        }
        #endregion

        #region 选择BSP
        private void rbt_BSP_CheckedChanged(object sender, EventArgs e)
        {
            bspSelect = rbt_BSP.Checked;
        }
        #endregion

        #endregion

        #region 初始化

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The XML component loader fills the whole client area, and the named controls exist only
        /// once it has loaded the layout from XMLPath; the client size matches the loader's 325 by
        /// 213.
        /// </summary>
        private void InitializeComponent()
        {
            this.xmlComponentLoader1 = new XmlComponentLoader();
            this.SuspendLayout();
            this.xmlComponentLoader1.BackColor = Color.Transparent;
            this.xmlComponentLoader1.Dock = DockStyle.Fill;
            this.xmlComponentLoader1.Location = new Point(0, 0);
            this.xmlComponentLoader1.Name = StringTable.hNs1b1ABIH(0);
            this.xmlComponentLoader1.Size = new Size(325, 213);
            this.xmlComponentLoader1.TabIndex = 1;
            this.xmlComponentLoader1.XMLPath = StringTable.hNs1b1ABIH(16888);
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(325, 213);
            this.Controls.Add(this.xmlComponentLoader1);
            this.Location = new Point(0, 0);
            this.Name = StringTable.hNs1b1ABIH(17128);
            this.Text = FPLYGLStringBase.OperationTypeOther;
            this.ResumeLayout(false);
        }

        private void Initialize()
        {
            InitializeComponent();
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = true;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            // Every control field is fetched by name from the loaded layout, which is why
            // InitializeComponent has to come first.
            grp_Guide = xmlComponentLoader1.GetControlByName<AlritecGRP>(StringTable.hNs1b1ABIH(17156));
            rbt_JSP = xmlComponentLoader1.GetControlByName<AlritecRDO>(StringTable.hNs1b1ABIH(6596));
            rbt_BSP = xmlComponentLoader1.GetControlByName<AlritecRDO>(StringTable.hNs1b1ABIH(6614));
            btn_Confirm = xmlComponentLoader1.GetControlByName<AlritecBTN>(StringTable.hNs1b1ABIH(5546));
            btn_Cancel = xmlComponentLoader1.GetControlByName<AlritecBTN>(StringTable.hNs1b1ABIH(1376));
            btn_Confirm.DialogResult = DialogResult.OK;
            btn_Cancel.DialogResult = DialogResult.Cancel;
            // The initial state is set before the handlers are attached, so these assignments
            // raise no handler calls and the flags are set by hand to match.
            rbt_JSP.Checked = true;
            jspSelect = true;
            rbt_BSP.Checked = false;
            bspSelect = false;
            // The handlers are wired last so that only later user clicks keep jspSelect and
            // bspSelect in step with the radios.
            rbt_JSP.CheckedChanged += new EventHandler(rbt_JSP_CheckedChanged);
            rbt_BSP.CheckedChanged += new EventHandler(rbt_BSP_CheckedChanged);
        }

        #endregion
    }
}
