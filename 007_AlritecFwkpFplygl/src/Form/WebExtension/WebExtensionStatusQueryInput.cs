/*
 * Collects status-query criteria in a dialog whose controls are built from an XML layout, checks
 * them, sends them as an HTTPS request, and opens a result dialog with the parsed records. The
 * constructor registers the form as an application-wide message filter, looks up the XML-built
 * controls, fills the combo boxes and picks which criterion to show from TaxCardInstance.Machine;
 * the closing handler removes the filter. On query, initParam rebuilds queryParams in a fixed
 * order, AllocateCommon turns that list into the request document, and the parsed reply replaces
 * result before WebExtensionStatusQueryResult is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using log4net;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl.Form.WebExtension
{
    /// <summary>
    /// Implements IMessageFilter so that, while the form is open, it can drop certain mouse
    /// messages that arrive over controlFpfl.
    /// </summary>
    public class WebExtensionStatusQueryInput : DockForm, IMessageFilter
    {
        private IContainer components;
        protected XmlComponentLoader xmlComponentLoader1;
        private AlritecLBL controlSelectMachine;
        private AlritecCMB controlFpfl;
        private AlritecCMB controlJKZT;
        private AlritecCMB controlXQZT;
        private AlritecGRP grpSelectCriteria;
        private AlritecLBL lblDataRangeEnd;
        private AlritecLBL lblDataRangeStart;

        private DateTimePicker controlEndDate;
        private DateTimePicker controlStartDate;
        private AlritecBTN btnQuery;
        private AlritecBTN btnQuit;
        /// <summary>
        /// Rebuilt by initParam on each query. It holds five strings in this order: the controlFpfl
        /// value or the machine label text, the controlJKZT value, the controlXQZT value, the start
        /// date and the end date.
        /// </summary>
        public List<string> queryParams;
        /// <summary>
        /// Replaced through the out parameter of ParseAllocateQueryOutput on each query; a count of
        /// zero means no records matched.
        /// </summary>
        private List<WebExtensionStatusInfo> result;
        /// <summary>
        /// Built in the constructor from the REQ_PRINT property and used only as a path prefix for
        /// debug dumps.
        /// </summary>
        private string output;
        /// <summary>
        /// Set to false in the constructor; when true, the request and reply XML are saved to disk.
        /// </summary>
        private bool IS_DEBUG;
        private ILog logger;

        protected override void Dispose(bool disposing)
        {
            // components stays null after the constructor, so this check keeps Dispose from
            // dereferencing it.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates only the XmlComponentLoader. Every other control is built by the loader from the
        /// file at XMLPath and is fetched by name in InitializeObject.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(WebExtensionStatusQueryInput));
            this.xmlComponentLoader1 = new XmlComponentLoader();
            base.SuspendLayout();
            this.xmlComponentLoader1.BackColor = Color.Transparent;
            this.xmlComponentLoader1.Dock = DockStyle.Fill;
            this.xmlComponentLoader1.Location = new Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new Size(410, 0x109);
            this.xmlComponentLoader1.TabIndex = 8;
            this.xmlComponentLoader1.XMLPath = @"Res\UI\Form\Export\WebExtensionStatusForm.xml";
            base.AutoScaleDimensions = new SizeF(6F, 12F);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(410, 0x109);
            base.Controls.Add(this.xmlComponentLoader1);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "WebExtensionStatusQueryInput";
            this.TabText = "推送状态查询条件";
            this.Text = "推送状态查询条件";
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Must run before any control field is used, because those fields stay unset until they
        /// are looked up here. The lookups rely on these name strings matching the names in the XML
        /// layout exactly.
        /// </summary>
        private void InitializeObject()
        {
            this.InitializeComponent();
            this.controlJKZT = this.xmlComponentLoader1.GetControlByName<AlritecCMB>("CMBJKZT");
            this.controlXQZT = this.xmlComponentLoader1.GetControlByName<AlritecCMB>("CMBXQZT");
            this.controlFpfl = this.xmlComponentLoader1.GetControlByName<AlritecCMB>("CMBFPFL");
            this.controlSelectMachine = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblSelectMachine");
            this.lblDataRangeEnd = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblDataRangeEnd");
            this.lblDataRangeStart = this.xmlComponentLoader1.GetControlByName<AlritecLBL>("lblDataRangeStart");
            this.grpSelectCriteria = this.xmlComponentLoader1.GetControlByName<AlritecGRP>("grpSelectCriteria");
            this.controlStartDate = this.xmlComponentLoader1.GetControlByName<DateTimePicker>("dateStart");
            this.controlEndDate = this.xmlComponentLoader1.GetControlByName<DateTimePicker>("dateEnd");
            this.btnQuery = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnQuery");
            this.btnQuit = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnCancel");
            // DropDownList makes the two status boxes select-only, so their value comes from the
            // bound rows. controlFpfl stays editable and is filtered by controlFpfl_KeyPress
            // instead.
            this.controlJKZT.DropDownStyle = ComboBoxStyle.DropDownList;
            this.controlXQZT.DropDownStyle = ComboBoxStyle.DropDownList;
            this.controlFpfl.KeyPress += new KeyPressEventHandler(this.controlFpfl_KeyPress);
            this.btnQuery.Click += new EventHandler(this.btnQuery_Click);
            this.btnQuit.Click += new EventHandler(this.btnQuit_Click);
            // Closing removes the message filter added in the constructor, so the application
            // stops calling PreFilterMessage on this form.
            base.FormClosing += new FormClosingEventHandler(this.WEIS_Closing);
        }

        /// <summary>
        /// The application calls this for each message before dispatch, and returning true discards
        /// the message. The method builds controlFpfl's rectangle from its Location and Size and
        /// tests whether the cursor, converted to this form's client coordinates, lies inside it.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            Rectangle rect = new Rectangle(this.controlFpfl.Location, this.controlFpfl.Size);
            Point refdpt = base.PointToClient(MousePosition);
            if (rect.Contains(refdpt))
            {
                // 0x204, 0x205 and 0x206 are the Win32 right-button down, up and double-click
                // messages, so right clicks over the box are dropped. All other messages, and all
                // messages sent while the cursor is elsewhere, pass through.
                switch (m.Msg)
                {
                    case 0x204:
                        return true;

                    case 0x205:
                        return true;

                    case 0x206:
                        return true;
                }
            }
            return false;
        }

        public WebExtensionStatusQueryInput()
        {
            this.components = null;
            this.queryParams = new List<string>();
            this.result = new List<WebExtensionStatusInfo>();
            // Combines the REQ_PRINT property value with a file name; the debug saves then append
            // another file name to this whole string.
            this.output = Path.Combine(PropertyUtil.GetValue("REQ_PRINT"), @"WebExt_Status_QueryInput.xml");
            this.IS_DEBUG = false;
            this.logger = LogUtil.GetLogger<WebExtensionStatusQueryInput>();
            Application.AddMessageFilter(this);
            this.InitializeObject();
            // The combo fills and label changes depend on InitializeObject having run first, since
            // the fields are unset before that.
            this.InitComboBox_jkzt();
            this.InitComboBox_xqzt();
            // When Machine is 0, controlFpfl stays as a typed number or an "All" criterion and the
            // machine label is hidden. Any other value shows the machine number in the label and
            // hides controlFpfl, and initParam sends the label text instead.
            if (0 == base.TaxCardInstance.Machine)
            {
                this.InitComboBox_selectMachine();
                this.controlSelectMachine.Visible = false;
                this.grpSelectCriteria.Text = "请选择推送日志状态查询条件";
                this.lblDataRangeStart.Text = "接口同步开始日期：";
                this.lblDataRangeEnd.Text = "接口同步结束日期：";
            }
            else
            {
                this.controlSelectMachine.Text = base.TaxCardInstance.Machine.ToString();
                this.controlFpfl.Visible = false;
                this.grpSelectCriteria.Text = "请选择推送日志状态查询条件";
                this.lblDataRangeStart.Text = "接口同步开始日期：";
                this.lblDataRangeEnd.Text = "接口同步结束日期：";
            }
            // The Now values are always replaced, because GetCardMonthRange takes both variables
            // as out parameters.
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            InvoiceHelper.GetCardMonthRange(out start, out end);
            this.controlStartDate.Value = start;
            this.controlEndDate.Value = end;
        }

        /// <summary>
        /// Binds a two-column table to controlJKZT: StatusName is shown, and StatusValue is what
        /// initParam sends. The "All" row with an empty value always comes first. Each further row
        /// is added only when its QYLX flag on the tax card is set, so with no flag set the box
        /// holds only "All".
        /// </summary>
        private void InitComboBox_jkzt()
        {
            try
            {
                DataTable table = new DataTable();
                table.Columns.Add("StatusName");
                table.Columns.Add("StatusValue");
                DataRow row = table.NewRow();
                row["StatusName"] = "全部";
                row["StatusValue"] = "";
                table.Rows.Add(row);
                if ((base.TaxCardInstance).QYLX.ISZYFP)
                {
                    row = table.NewRow();
                    row["StatusName"] = "未推送";
                    row["StatusValue"] = "0";
                    table.Rows.Add(row);
                }
                if ((base.TaxCardInstance).QYLX.ISPTFP)
                {
                    row = table.NewRow();
                    row["StatusName"] = "推送中";
                    row["StatusValue"] = "1";
                    table.Rows.Add(row);
                }
                if ((base.TaxCardInstance).QYLX.ISJDC)
                {
                    row = table.NewRow();
                    row["StatusName"] = "推送成功";
                    row["StatusValue"] = "1";
                    table.Rows.Add(row);
                }
                if ((base.TaxCardInstance).QYLX.ISPTFPJSP)
                {
                    row = table.NewRow();
                    row["StatusName"] = "推送失败";
                    row["StatusValue"] = "2";
                    table.Rows.Add(row);
                }
                if ((base.TaxCardInstance).QYLX.ISPTFPDZ)
                {
                    row = table.NewRow();
                    row["StatusName"] = "当前代码已推送";
                    row["StatusValue"] = "3";
                    table.Rows.Add(row);
                }
                // ValueMember and DisplayMember are set before DataSource, so the binding picks up
                // these columns as soon as it is attached.
                this.controlJKZT.ValueMember = "StatusValue";
                this.controlJKZT.DisplayMember = "StatusName";
                this.controlJKZT.DataSource = table;
            }
            catch (BaseException exception)
            {
                this.logger.Error(exception.Message);
                ExceptionHandler.HandleError(exception);
            }
            catch (Exception exception2)
            {
                this.logger.Error(exception2.Message);
                ExceptionHandler.HandleError(exception2);
            }
        }

        /// <summary>
        /// Called only when Machine is 0. It gives controlFpfl a single "All" entry with an empty
        /// value; the box stays editable, so a number can still be typed.
        /// </summary>
        private void InitComboBox_selectMachine()
        {
            try
            {
                DataTable table = new DataTable();
                table.Columns.Add("StatusName");
                table.Columns.Add("StatusValue");
                DataRow row = table.NewRow();
                row["StatusName"] = "全部";
                row["StatusValue"] = "";
                table.Rows.Add(row);
                this.controlFpfl.ValueMember = "StatusValue";
                this.controlFpfl.DisplayMember = "StatusName";
                this.controlFpfl.DataSource = table;
            }
            catch (BaseException exception)
            {
                this.logger.Error(exception.Message);
                ExceptionHandler.HandleError(exception);
            }
            catch (Exception exception2)
            {
                this.logger.Error(exception2.Message);
                ExceptionHandler.HandleError(exception2);
            }
        }

        /// <summary>
        /// Unlike controlJKZT, this list is fixed and does not depend on the tax card: "All" with
        /// an empty value, followed by the values 0 to 3.
        /// </summary>
        private void InitComboBox_xqzt()
        {
            try
            {
                DataTable table = new DataTable();
                table.Columns.Add("StatusName");
                table.Columns.Add("StatusValue");
                DataRow row = table.NewRow();
                row["StatusName"] = "全部";
                row["StatusValue"] = "";
                table.Rows.Add(row);
                row = table.NewRow();
                row["StatusName"] = "未取消";
                row["StatusValue"] = "0";
                table.Rows.Add(row);
                row = table.NewRow();
                row["StatusName"] = "已取消";
                row["StatusValue"] = "1";
                table.Rows.Add(row);
                row = table.NewRow();
                row["StatusName"] = "红字发票";
                row["StatusValue"] = "2";
                table.Rows.Add(row);
                row = table.NewRow();
                row["StatusName"] = "已作废";
                row["StatusValue"] = "3";
                table.Rows.Add(row);
                this.controlXQZT.ValueMember = "StatusValue";
                this.controlXQZT.DisplayMember = "StatusName";
                this.controlXQZT.DataSource = table;
            }
            catch (BaseException exception)
            {
                this.logger.Error(exception.Message);
                ExceptionHandler.HandleError(exception);
            }
            catch (Exception exception2)
            {
                this.logger.Error(exception2.Message);
                ExceptionHandler.HandleError(exception2);
            }
        }

        private void WEIS_Closing(object sender, FormClosingEventArgs e)
        {
            Application.RemoveMessageFilter(this);
        }

        /// <summary>
        /// Checks the inputs and fills queryParams. On a failed check it shows a message and
        /// returns false. Every add comes after every check, so a failed check always leaves the
        /// list empty.
        /// </summary>
        private bool initParam()
        {
            this.queryParams.Clear();
            if (0 == base.TaxCardInstance.Machine)
            {
                String jkzt = "接口同步状态";
                // Only the Machine 0 path checks controlFpfl; empty text is rejected and focus
                // moves to the box.
                if (this.controlFpfl.Text.Equals(string.Empty))
                {
                    this.controlFpfl.Focus();
                    MessageManager.ShowMsgBox("INP-310753", new string[] { jkzt });
                    return false;
                }
                char[] fp = this.controlFpfl.Text.ToCharArray();
                // Any text other than "All" must be all digits. For example, "12a" fails here, and
                // so do "-" and ".", since they are not digits.
                if (0 != string.Compare(this.controlFpfl.Text.ToString(), "全部"))
                {
                    for (int i = 0; i < fp.Length; i++)
                    {
                        if (!char.IsDigit(fp[i]))
                        {
                            MessageManager.ShowMsgBox("INP-310752", new string[] { jkzt, "开票状态" });
                            return false;
                        }
                    }
                }
                // Digit-only text is parsed and must lie between 1 and 29999. For example, "0" and
                // "30000" are refused, and "123" passes.
                if ((0 != string.Compare(this.controlFpfl.Text, "全部")) && (this.controlFpfl.Text.IndexOf("-") < 0) && (this.controlFpfl.Text.IndexOf(".") < 0))
                {
                    int parameter = Convert.ToInt32(this.controlFpfl.Text);
                    if ((parameter < 1) || (parameter > 29999))
                    {
                        this.controlFpfl.Focus();
                        MessageManager.ShowMsgBox("INP-310751", new string[] { "查询接口同步日志状态参数填写有误。", "有效范围为1.0000~2.9999。" });
                        return false;
                    }
                }
            }
            // Compares the full picker values, time of day included; equal values pass.
            if (this.controlStartDate.Value > this.controlEndDate.Value)
            {
                MessageManager.ShowMsgBox("INP-490703");
                return false;
            }
            // The first parameter is an empty string for "All", matching the empty StatusValue
            // used by the combos. Otherwise it is the typed number, or the machine label text when
            // Machine isn't 0.
            if (0 == base.TaxCardInstance.Machine){
                if ("全部" == this.controlFpfl.Text){
                    this.queryParams.Add("");
                } else {
                    this.queryParams.Add(controlFpfl.Text);
                }
            } 
            else
            {
                this.queryParams.Add(this.controlSelectMachine.Text);
            }
            // SelectedValue comes from the StatusValue column, so choosing "All" in either box
            // sends an empty string. Both dates are formatted as yyyy-MM-dd, which drops the time
            // of day.
            this.queryParams.Add((this.controlJKZT.SelectedValue.ToString()));
            this.queryParams.Add((this.controlXQZT.SelectedValue.ToString()));
            this.queryParams.Add(this.controlStartDate.Value.ToString("yyyy-MM-dd"));
            this.queryParams.Add(this.controlEndDate.Value.ToString("yyyy-MM-dd"));
            return true;
        }

        /// <summary>
        /// Setting Cancel gives that result to a caller using ShowDialog. Closing the form then
        /// triggers WEIS_Closing.
        /// </summary>
        private void btnQuit_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
            base.Close();
        }

        /// <summary>
        /// Runs the check, builds the request from queryParams, sends it under the name
        /// "QueryChangeRecord", parses the reply and shows the records. Each failure shows a
        /// message box and ends the method.
        /// </summary>
        private void btnQuery_Click(object sender, EventArgs e)
        {
            //参数初始化和前端的校验
            if (!this.initParam())
            {
                return;
            }
            //组织http参数，发起查询请求
            XmlDocument sendXmlDoc = AllocateCommon.CreateAllocateQueryInput(this.queryParams);
            // Debug dumps are written under the output prefix.
            if (this.IS_DEBUG)
            {
                sendXmlDoc.Save(this.output + "WebExt_Status_QueryOutput.xml");
            }
            int result = 0;
            string returnMsg = string.Empty;
            result = HttpsSender.SendMsg("QueryChangeRecord", sendXmlDoc.InnerXml, ref returnMsg);

            // A nonzero return shows returnMsg as the error text. On zero, returnMsg holds the
            // reply XML that is loaded next.
            if (0 != result)//处理http响应error
            {
                MessageManager.ShowMsgBox(returnMsg);
                return;
            }

            //解析响应
            XmlDocument recvXmlDoc = new XmlDocument();
            recvXmlDoc.LoadXml(returnMsg);
            if (this.IS_DEBUG)
            {
                recvXmlDoc.Save(this.output + "WebExt_Status_QueryOutput.xml");
            }

            string resuleMsg = string.Empty;
            // result is replaced through the out parameter; on failure, resuleMsg carries the text
            // that is shown.
            bool isSuccess = AllocateCommon.ParseAllocateQueryOutput(recvXmlDoc, out resuleMsg, out this.result);
            if (!isSuccess)//处理解析失败
            {
                MessageManager.ShowMsgBox(resuleMsg);
                return;
            }

            //窗口显示
            if (0 == this.result.Count)
            {
                // An empty list is reported as no matching data, and no result window opens.
                MessageManager.ShowMsgBox("INP-310754", new string[] { "请重新输入条件后重试", "无匹配数据" });
                return;
            }
            // The result dialog is modal, so this form waits until the user closes it.
            using (WebExtensionStatusQueryResult webExtensionStatusQueryResult = new WebExtensionStatusQueryResult(this.result))
            {
                webExtensionStatusQueryResult.ShowDialog();
            }
        }

        /// <summary>
        /// Filters typing into controlFpfl; setting Handled to true drops the key. The "-" key is
        /// always let through. Other keys are blocked once the text reaches five characters with
        /// nothing selected, and any non-digit key is blocked.
        /// </summary>
        private void controlFpfl_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                if (e.KeyChar.ToString().Equals("-"))
                {
                    e.Handled = false;
                    return;
                }
                // Typing over a selection replaces it, so the cap applies only when nothing is
                // selected. For example, with "12345" and no selection, a sixth key is rejected.
                if ((this.controlFpfl.Text.Length >= 5) && (this.controlFpfl.SelectedText.Length <= 0))
                {
                    e.Handled = true;
                    return;
                }
                if (!char.IsDigit(e.KeyChar))
                {
                    e.Handled = true;
                    return;
                }
                // If the text holds "-" or "." after its first character, a digit key clears the
                // box. The key is not marked handled, so that digit is then entered into the
                // cleared box.
                if ((this.controlFpfl.Text.IndexOf("-") > 0) || (this.controlFpfl.Text.IndexOf(".") > 0))
                {
                    this.controlFpfl.Text = "";
                    return;
                }
            }
            catch (BaseException exception)
            {
                this.logger.Error(exception.Message);
                ExceptionHandler.HandleError(exception);
            }
            catch (Exception exception2)
            {
                this.logger.Error(exception2.Message);
                ExceptionHandler.HandleError(exception2);
            }
        }
    }
}
