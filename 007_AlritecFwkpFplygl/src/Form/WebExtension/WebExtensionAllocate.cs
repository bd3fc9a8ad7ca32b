/*
 * Shows the stock list inherited from its base window and lets the user allocate invoices from the
 * current row, through either the choose toolbar button or a double-click on the grid. The row's
 * six identifying cells are copied as trimmed strings into the shared SelectedItems list. That
 * list is handed to an input dialog, and the grid is re-queried when the dialog returns OK. Every
 * entry point logs exceptions and passes them to the shared handler rather than propagating them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Alritec.Fwkp.Fplygl.Form.Abstract;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;

using log4net;

namespace Alritec.Fwkp.Fplygl.Form.WebExtension
{
    /// <summary>
    /// 税控发行界面
    /// </summary>
    public class WebExtensionAllocate : WebExtensionStockList
    {
        #region 成员
        /// <summary>
        /// 组件管理器
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// 日志管理器
        /// </summary>
        private ILog log;
        #endregion
        
        #region 方法
        /// <summary>
        /// 销毁界面
        /// </summary>
        /// <param name="disposing">销毁组件</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. base.Dispose must still run on both
            // paths so that the base window releases its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 初始化组件状态信息
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebExtensionAllocate));

            this.SuspendLayout();
            // 
            // WebExtensionAllocate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1527, 753);
            this.Name = "JSFrmAllocate";
            this.TabText = "发行税控发票";
            this.Text = "发行税控发票";
            this.FormClosing += new FormClosingEventHandler(ExtensionWindow_FormClosing);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        private void Initialize()
        {
            // Sets the form's size, titles and closing handler. The constructor later replaces the
            // Name assigned here.
            this.InitializeComponent();
        }
        #endregion
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public WebExtensionAllocate()
        {
            this.components = null;
            // The logger is created before the try block because both catch clauses below use it.
            this.log = LogUtil.GetLogger<WebExtensionAllocate>();

            // A failure while building the window is logged and reported, so the constructor does
            // not throw and the form may be only partly set up.
            try
            {
                //  界面化控件对象
                this.Initialize();
                // The button and the grid double-click share one handler, so both allocate from
                // whichever row is current.
                tool_Choose.Visible = true;
                tool_Choose.Click += new EventHandler(btnAssign_Click);
                csdg_Stock.DoubleClick += btnAssign_Click;
                this.strDaYinTitle = "发行税控发票";
                this.Name = "发行税控发票";

            }
            catch (BaseException be)
            {
                log.Error(be.Message);
                ExceptionHandler.HandleError(be);
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
        }
        #endregion
        #region 事件
        /// <summary>
        /// 发行按钮的点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAssign_Click(object sender, EventArgs e)
        {
            try
            {
                // OnClickbtnAssign catches its own exceptions, so these catches are a second layer
                // around it.
                OnClickbtnAssign();
            }
            catch (BaseException be)
            {
                log.Error(be.Message);
                ExceptionHandler.HandleError(be);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        #endregion
        /// <summary>
        /// Returns false when there is no current row or the grid has no rows. Otherwise it returns
        /// true, including after a cancelled dialog or a handled exception.
        /// </summary>
        private bool OnClickbtnAssign()
        {
            try
            {
                DataGridViewRow dr = this.csdg_Stock.CurrentRow;
                if (dr != null && csdg_Stock.RowCount > 0)
                {
                    // SelectedItems is shared state from the base class. Clearing it first stops
                    // values from an earlier allocation from piling up ahead of these six.
                    SelectedItems.Clear();//执行前，先清空发行信息
                    // The dialog receives these values only as an ordered list with no keys, so
                    // their order here is significant. A null cell value throws
                    // NullReferenceException, which the general catch below handles.
                    SelectedItems.Add(dr.Cells[Resource.strInvType].Value.ToString().Trim());//发票种类
                    SelectedItems.Add(dr.Cells[Resource.strInvDetail].Value.ToString().Trim());//发票代码
                    SelectedItems.Add(dr.Cells[Resource.strInvArea].Value.ToString().Trim());//地区
                    SelectedItems.Add(dr.Cells[Resource.strInvInfo].Value.ToString().Trim());//起始号码
                    SelectedItems.Add(dr.Cells[Resource.strInvNum].Value.ToString().Trim());//份数
                    SelectedItems.Add(dr.Cells[Resource.strBuyDate].Value.ToString().Trim());//领购日期

                    if (!(SelectedItems.Count > 0))
                    {
                        MessageManager.ShowMsgBox("请选择需要发票分配的记录！");
                        return false;
                    }

                    using (WebExtensionAllocateInput frmInput = new WebExtensionAllocateInput(SelectedItems))
                    {
                        if (System.Windows.Forms.DialogResult.OK == frmInput.ShowDialog())
                        {
                            // Calls the inherited query handler directly, with null sender and
                            // arguments, so the grid shows stock after the allocation.
                            this.QueryIndexChanged(null, null);//3.刷新窗体数据
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (BaseException be)
            {
                log.Error(be.Message);
                ExceptionHandler.HandleError(be);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            // Also reached after a cancelled dialog or a handled exception, so true does not mean
            // an allocation took place.
            return true;
        }


        /// <summary>
        /// 关闭已发行发票窗体事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExtensionWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 最简单的方法就是隐藏窗口，当切换到的时候再显式窗口
            Hide();
        }
    }
}
