/*
 * Shows a modal lookup dialog for invoices issued on a taxpayer's behalf and lets the user pick
 * one to credit. A query turns the date pickers and the two text boxes into an XML request, sends
 * it base64-encoded to the configured server, decodes the base64 XML reply, parses every invoice
 * and its line items into swdkFpxxList and then redraws the grid from that list. The list is
 * shared state. Each query clears it, parseQueryResult numbers its entries 0, 1, 2 in reply order,
 * DisplayGrid adds one row per entry in the same order, and confirming maps the current grid row
 * back to an entry through that number. Confirming checks the chosen invoice's amounts and its red
 * or blue status against IsRed, then sets DialogResult to OK so the caller can read
 * selectedInvoice. The invoice kind passed to the constructor picks both the request's root
 * element and which branch of parseQueryResult reads the reply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.Fptk.Properties;
using log4net;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Http;
using System.Xml;
using Alritec.Fwkp.CommonLibrary;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// Modal picker window whose layout comes from an XML description loaded at runtime rather than
    /// from designer-placed controls.
    /// </summary>
    public class WSPZCXForm : BaseForm
    {
        /// <summary>
        /// Stays null after construction, so Dispose has no container to release unless one is
        /// assigned elsewhere.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Builds the whole visible layout from the XML path in Resources; every other control
        /// field below is looked up from it by name in the constructor.
        /// </summary>
        private XmlComponentLoader xmlComponentLoader;
        private AlritecBTN btnQuery;
        private AlritecTXT txtinvNo;
        private AlritecTXT txtinvCode;
        private DateTimePicker dpBegin;
        private DateTimePicker dpEnd;
        private ToolStripButton btnReturn;
        private ToolStripButton btnParamSet;
        private ToolStripButton btnConfirm;
        private CustomStyleDataGrid dataGrid;
        /// <summary>
        /// Invoices from the last query in reply order; the position of each entry equals its index
        /// field and its grid row number, which GetCurrentSwdkFpxx relies on.
        /// </summary>
        private List<TaxAgentInvoice> swdkFpxxList;
        /// <summary>
        /// Result read by the caller after the dialog closes with OK; it is assigned as soon as a
        /// row is confirmed, even if a later check rejects that row.
        /// </summary>
        public TaxAgentInvoice selectedInvoice;
        private ToolStrip toolStrip;
        /// <summary>
        /// General error logger for this form.
        /// </summary>
        private ILog _Log;
        /// <summary>
        /// Backing value for IsRed; defaults to false, so only positive-amount invoices pass
        /// CheckValidInvoice unless the caller sets it.
        /// </summary>
        private bool _IsRed;
        /// <summary>
        /// Invoice kind fixed at construction; it disables querying for DZFP, picks the request
        /// root element and selects the parse branch.
        /// </summary>
        private InvoiceType2 _fplx;
        /// <summary>
        /// Starts as the PC clock and is replaced by the tax card clock in SetDateTimeValue when
        /// that call succeeds.
        /// </summary>
        private DateTime now;
        /// <summary>
        /// Logger registered under the InvoiceForm_ZZS type, so the request and reply text logged
        /// by btnQuery_Click goes to that logger rather than _Log.
        /// </summary>
        private ILog varLog;

        /// <summary>
        /// Whether the caller wants a negative (red) invoice; CheckValidInvoice only accepts an
        /// invoice whose isRed flag equals this value.
        /// </summary>
        public bool IsRed
        {
            get
            {
                return this._IsRed;
            }
            set
            {
                this._IsRed = value;
            }
        }

        /// <summary>
        /// Releases the component container when disposing from code, then lets the base form
        /// release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only places the XML-driven loader over the whole client area and sets the window title;
        /// the loader must be created here before the constructor can look up any named control.
        /// </summary>
        private void InitializeComponent()
        {
            this.xmlComponentLoader = new XmlComponentLoader();
            this.SuspendLayout();
            this.xmlComponentLoader.BackColor = Color.Transparent;
            this.xmlComponentLoader.Dock = DockStyle.Fill;
            this.xmlComponentLoader.Location = new Point(0, 0);
            this.xmlComponentLoader.Name = "xmlComponentLoader";
            this.xmlComponentLoader.Size = new Size(759, 427);
            this.xmlComponentLoader.TabIndex = 0;
            this.xmlComponentLoader.XMLPath = Resources.WSPZCXFormXmlPath;
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(759, 427);
            this.Controls.Add(this.xmlComponentLoader);
            this.Name = "WSPZCXForm";
            this.Text = "外商投资企业抵免所得税发票查询列表";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sets up the loggers and the invoice kind, builds the layout, fetches each named control
        /// from the XML layout and wires the events. The fetches must follow InitializeComponent,
        /// because the loader does not exist before it.
        /// </summary>
        public WSPZCXForm(InvoiceType2 fplx)
        {
            this._Log = LogUtil.GetLogger<WSPZCXForm>();
            this.now = DateTime.Now;
            this.varLog = LogUtil.GetLogger<InvoiceForm_ZZS>();
            this.components = null;
            this._fplx = fplx;
            this.InitializeComponent();
            this.btnQuery = this.xmlComponentLoader.GetControlByName<AlritecBTN>("btnQuery");
            this.txtinvNo = this.xmlComponentLoader.GetControlByName<AlritecTXT>("txtinvNo");
            this.txtinvCode = this.xmlComponentLoader.GetControlByName<AlritecTXT>("txtinvCode");
            this.dpBegin = this.xmlComponentLoader.GetControlByName<DateTimePicker>("dpBegin");
            this.dpEnd = this.xmlComponentLoader.GetControlByName<DateTimePicker>("dpEnd");
            this.btnReturn = this.xmlComponentLoader.GetControlByName<ToolStripButton>("tsbReturn");
            this.btnParamSet = this.xmlComponentLoader.GetControlByName<ToolStripButton>("tsbSet");
            this.btnConfirm = this.xmlComponentLoader.GetControlByName<ToolStripButton>("tsbOK");
            this.dataGrid = this.xmlComponentLoader.GetControlByName<CustomStyleDataGrid>("grdInfo");
            this.toolStrip = this.xmlComponentLoader.GetControlByName<ToolStrip>("tlbMain");
            ControlStyleUtil.SetToolStripStyle(this.toolStrip);
            // Return, settings, OK and query buttons each get one handler; a grid double-click
            // reuses the OK handler, so double-clicking a row confirms it.
            this.btnReturn.Click += new EventHandler(this.btnReturn_Click);
            this.btnParamSet.Click += new EventHandler(this.btnParamSet_Click);
            this.btnConfirm.Click += new EventHandler(this.btnConfirm_Click);
            this.btnQuery.Click += new EventHandler(this.btnQuery_Click);
            this.dataGrid.DoubleClick += new EventHandler(this.btnConfirm_Click);
            // Only the code box filters keystrokes; the number box handler accepts everything.
            this.txtinvCode.KeyPress += new KeyPressEventHandler(this.txtinvCode_KeyPress);
            this.txtinvNo.KeyPress += new KeyPressEventHandler(this.txtinvNo_KeyPress);
            // Caps typed input at 20 characters for the code and 100 for the number;
            // btnQuery_Click separately rejects a non-empty code shorter than 6.
            this.txtinvCode.MaxLength = 20;
            this.txtinvNo.MaxLength = 100;
            // DZFP invoices cannot be queried from this dialog, so the query button starts
            // disabled for that kind.
            if (fplx == InvoiceType2.DZFP)
                this.btnQuery.Enabled = false;
            else
                this.btnQuery.Enabled = true;
            // Single, whole-row, read-only selection keeps CurrentRow pointing at exactly one
            // invoice for btnConfirm_Click.
            this.dataGrid.AllowUserToAddRows = false;
            this.dataGrid.MultiSelect = false;
            this.dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGrid.ReadOnly = true;
            // Default date range comes from the tax card clock; the result list is created
            // afterwards, so nothing is queried yet.
            this.SetDateTimeValue();
            this.swdkFpxxList = new List<TaxAgentInvoice>();
        }

        /// <summary>
        /// Presets the range to run from the 1st of the current month to today by the tax card
        /// clock. If the card clock reads the 17th, the pickers show the 1st through the 17th of
        /// that month.
        /// </summary>
        private void SetDateTimeValue()
        {
            try
            {
                // Reads the clock first, so if it throws neither picker changes, now keeps
                // DateTime.Now and the user sees the error text.
                this.now = TaxCardInstance.GetCardClock();
                int year = this.now.Year;
                int month = this.now.Month;
                int day = this.now.Day;
                this.dpBegin.Value = new DateTime(year, month, 1);
                this.dpEnd.Value = new DateTime(year, month, day);
            }
            catch (Exception ex)
            {
                this._Log.Error(ex.Message);
                MessageManager.ShowMsgBox(ex.Message, new string[0]);
            }
        }

        /// <summary>
        /// Runs one query end to end: it clears the previous result, validates input, builds and
        /// posts the request, decodes the reply, parses it and redraws the grid. Any exception
        /// along the way, including parse failures on a malformed reply, ends in the single catch,
        /// which shows a network error and logs the message.
        /// </summary>
        private void btnQuery_Click(object sender, EventArgs e)
        {
            byte[] numArray1 = new byte[0];
            string str1 = string.Empty;
            // Cleared before validation, together with the grid rows, so a rejected query still
            // drops the earlier results and selection.
            this.swdkFpxxList.Clear();
            this.dataGrid.Rows.Clear();
            this.selectedInvoice = null;
            try
            {
                // At least one of number or code must be non-blank after trimming.
                if (this.txtinvNo.Text.Trim().Length <= 0 && this.txtinvCode.Text.Trim().Length <= 0)
                {
                    MessageManager.ShowMsgBox("请输入发票号码或发票代码！");
                }
                else
                {
                    // A blank code is allowed, but a non-blank one must have 6 or more characters,
                    // so "12345" is rejected and "123456" passes.
                    if (this.txtinvCode.Text.Trim().Length > 0 && this.txtinvCode.Text.Trim().Length < 6)
                    {
                        MessageManager.ShowMsgBox("请正确输入发票代码！");
                    }
                    else
                    {
                        // Compares the dates as yyyy-MM-dd strings, whose text order equals date
                        // order, so the time of day on the pickers is ignored.
                        if (string.Compare(this.dpBegin.Value.ToString("yyyy-MM-dd"), this.dpEnd.Value.ToString("yyyy-MM-dd")) == 1)
                        {
                            MessageManager.ShowMsgBox("开始日期不能大于结束日期！");
                        }
                        else
                        {
                            // The request XML is logged in full before sending.
                            string str2 = this.SetReqParamToInternet();
                            this.varLog.Info("查询请求：" + str2);
                            if (null == str2)
                            {
                                MessageManager.ShowMsgBox("系统发生错误，设置请求信息为空！");
                            }
                            else
                            {
                                // Server address comes from the settings store that the settings
                                // dialog edits; an empty or whitespace value stops the query here.
                                string property = PropertyUtil.GetValue("ServerUrl");
                                if (property.Trim().Length == 0)
                                {
                                    MessageManager.ShowMsgBox("服务器连接错误，无法查询");
                                }
                                else
                                {
                                    // The post's ref argument receives an int from the call that
                                    // this method does not read afterwards.
                                    int num = 0;
                                    WebClient webClient = new WebClient();
                                    string str3 = "";
                                    // The request travels as base64 of the bytes from
                                    // ToolUtil.GetBytes; if those bytes are null or empty, an
                                    // empty body is posted.
                                    byte[] bytes = ToolUtil.GetBytes(str2);
                                    if (bytes != null && bytes.Length > 0)
                                        str3 = Convert.ToBase64String(bytes);
                                    string str4 = webClient.Post(property, str3, ref num);
                                    XmlDocument xmlDocument = new XmlDocument();
                                    // Without a resolver, LoadXml does not fetch external DTDs or
                                    // entities referenced by the reply.
                                    xmlDocument.XmlResolver = null;
                                    // The reply is also base64, so it is decoded back to bytes and
                                    // turned into text with ToolUtil.GetString before parsing.
                                    if (null != str4 && str4.Length > 0)
                                    {
                                        numArray1 = Convert.FromBase64String(str4);
                                        str1 = ToolUtil.GetString(numArray1);
                                    }
                                    this.varLog.Info("返回信息：" + str1);
                                    // An empty reply leaves the document with no root.
                                    // parseQueryResult then gets null for "business" and throws,
                                    // so after the timeout message the catch block also shows its
                                    // network message.
                                    if (str1 != string.Empty)
                                        xmlDocument.LoadXml(str1);
                                    if (null == str1 || "" == str1)
                                    {
                                        str1 = "challenge";
                                        MessageManager.ShowMsgBox("设备通讯超时或网络连接失败！");
                                    }
                                    // Parsing fills swdkFpxxList, and only after it returns does
                                    // DisplayGrid copy the list to the grid. A failure partway
                                    // keeps the invoices parsed so far in the list, but skips the
                                    // redraw.
                                    this.parseQueryResult(xmlDocument);
                                    this.DisplayGrid();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageManager.ShowMsgBox("网络连接超时或网络异常，请稍后重试！");
                this._Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Accepts every key, so the number box takes any character up to its 100-character limit.
        /// </summary>
        private void txtinvNo_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Lets through letters, digits, Enter and Backspace, and swallows every other key by
        /// marking it handled. IsLetterOrDigit is Unicode-aware, so letters of any script pass.
        /// </summary>
        private void txtinvCode_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsLetterOrDigit(e.KeyChar) || e.KeyChar == '\r' || e.KeyChar == '\b')
                return;
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds every row from swdkFpxxList in list order, which keeps row i aligned with the
        /// invoice whose index is i, as btnConfirm_Click expects.
        /// </summary>
        private void DisplayGrid()
        {
            this.dataGrid.Rows.Clear();
            foreach (TaxAgentInvoice swdkFpxx in this.swdkFpxxList)
            {
                if (swdkFpxx != null)
                {
                    // Sixteen columns in grid order. The tax rate is shown as a percentage, so sLv
                    // "0.03" becomes "3 %". An empty or non-numeric sLv makes double.Parse throw,
                    // which the query handler's catch reports.
                    string[] strArray = new string[16] { swdkFpxx.fpxx.wspzhm, swdkFpxx.InvoiceType, swdkFpxx.IsIssued == "Y" ? "是" : "否", swdkFpxx.fpxx.gfmc, swdkFpxx.fpxx.gfsh, swdkFpxx.fpxx.gfdzdh, swdkFpxx.fpxx.gfyhzh, swdkFpxx.fpxx.kprq, swdkFpxx.fpxx.je, (double.Parse(swdkFpxx.fpxx.sLv) * 100.0).ToString() + " %", swdkFpxx.fpxx.se, swdkFpxx.fpxx.bz, swdkFpxx.fpxx.kpr, swdkFpxx.fpxx.skr, swdkFpxx.fpxx.fhr, "" };
                    string str = "";
                    // For already-credited invoices, the last column lists each earlier credit as
                    // code-number followed by a semicolon, e.g. "A-1;B-2;"; other invoices get an
                    // empty cell.
                    if (swdkFpxx.IsIssued == "Y")
                    {
                        foreach (OriginalInvoiceCode ykfpDmHm in swdkFpxx.ykfpDmHms)
                        {
                            str = str + ykfpDmHm.InvoiceCode + "-";
                            str = str + ykfpDmHm.InvoiceNumber + ";";
                        }
                    }
                    strArray[15] = str;
                    // Rows.Add returns the new row's position; each added row is then locked
                    // against editing.
                    int index = this.dataGrid.Rows.Add(strArray);
                    if (index >= 0)
                        this.dataGrid.Rows[index].ReadOnly = true;
                }
            }
        }

        private void btnReturn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the settings dialog modally. Settings it saves, such as ServerUrl, are read again
        /// at the next query.
        /// </summary>
        private void btnParamSet_Click(object sender, EventArgs e)
        {
            new ArgsSetForm().ShowDialog();
        }

        /// <summary>
        /// Confirms the current row. Before closing with OK it looks up the invoice, rejects
        /// line-item sets whose amounts leave nothing to return, checks red or blue status, and
        /// asks the user to confirm. An empty grid or no current row only shows a prompt.
        /// </summary>
        private void btnConfirm_Click(object sender, EventArgs e)
        {
            if (this.dataGrid.RowCount > 0)
            {
                if (this.dataGrid.CurrentRow.Index > -1)
                {
                    // Row position doubles as the invoice index because both come from the same
                    // list order.
                    this.selectedInvoice = this.GetCurrentSwdkFpxx(this.dataGrid.CurrentRow.Index);
                    if (this.selectedInvoice != null)
                    {
                        // With one line, the invoice is refused when its total is non-zero and no
                        // larger in magnitude than the line's KCE. A total of 100 with KCE "100"
                        // is refused, while a total of 100 with KCE "0" passes.
                        if (this.selectedInvoice.fpxx.Mxxx.Count == 1)
                        {
                            string str = this.selectedInvoice.fpxx.Mxxx[0][InvoiceItemField.KCE].ToString();
                            string je = this.selectedInvoice.fpxx.je;
                            if (Convert.ToDouble(je) != 0 && Math.Abs(double.Parse(je)) <= Math.Abs(double.Parse(str)))
                            {
                                MessageManager.ShowMsgBox("退货/折让明细不能为空！");
                                return;
                            }
                        }
                        else if (this.selectedInvoice.fpxx.Mxxx.Count == 2 && Convert.ToDouble(this.selectedInvoice.fpxx.Mxxx[0][InvoiceItemField.JE]) + Convert.ToDouble(this.selectedInvoice.fpxx.Mxxx[1][InvoiceItemField.JE]) - Convert.ToDouble(this.selectedInvoice.fpxx.Mxxx[0][InvoiceItemField.KCE]) <= 0.0)
                        {
                            MessageManager.ShowMsgBox("退货/折让明细不能为空！");
                            return;
                        }
                        // The red or blue check runs only after the amount checks pass; a mismatch
                        // shows its own prompt and leaves the dialog open.
                        if (this.CheckValidInvoice(this.selectedInvoice))
                        {
                            // An invoice already used for credits shows up to ten of those earlier
                            // code-number pairs, one per line, followed by "......" when there are
                            // more. The user then chooses whether to credit it again.
                            if (this.selectedInvoice.IsIssued == "Y")
                            {
                                string str = "";
                                if (this.selectedInvoice.IsIssued == "Y")
                                {
                                    int index = 0;
                                    foreach (OriginalInvoiceCode ykfpDmHm in this.selectedInvoice.ykfpDmHms)
                                    {
                                        if (index < 10)
                                        {
                                            str = str + ykfpDmHm.InvoiceCode + "-";
                                            str = str + ykfpDmHm.InvoiceNumber + "\r\n";
                                        }
                                        else
                                        {
                                            str = str + "\r\n......";
                                            break;
                                        }
                                        ++index;
                                    }
                                }
                                if (MessageManager.ShowMsgBox("该发票已被用于开具红字数电发票，\r\n已开具红字数电发票的信息如下：\r\n\r\n{0}可通过其他的方式为该发票开具红票，否则手工开具发票可能会出现重号情况。\r\n\r\n是否选择该发票开具红票？", str) == DialogResult.Yes)
                                    this.DialogResult = DialogResult.OK;
                            }
                            else if (MessageManager.ShowMsgBox("您选择的发票号码是{0}，请核对！", this.selectedInvoice.fpxx.wspzhm) == DialogResult.Yes)
                                this.DialogResult = DialogResult.OK;
                        }
                    }
                }
                else
                    MessageManager.ShowMsgBox("请选择行！");
            }
            else
                MessageManager.ShowMsgBox("请选择行！");
        }

        /// <summary>
        /// Returns false and tells the user which sign to pick when the invoice's isRed flag
        /// differs from IsRed. For example, IsRed false with a negative invoice asks for a positive
        /// one.
        /// </summary>
        private bool CheckValidInvoice(TaxAgentInvoice swdkFpxx)
        {
            bool flag = true;
            if (swdkFpxx.fpxx.isRed != this.IsRed)
            {
                if (!this.IsRed)
                    MessageManager.ShowMsgBox("请选择正数发票！");
                else
                    MessageManager.ShowMsgBox("请选择负数发票！");
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Reads the reply into swdkFpxxList. It expects a "business" root whose "returncode" must
        /// be "0000" to continue; any other code shows "returnmsg". Every child element read with
        /// SelectSingleNode must exist, because a missing one yields null and the following
        /// InnerText throws, aborting the rest of the parse.
        /// </summary>
        private void parseQueryResult(XmlDocument xmlDoc)
        {
            XmlNode xmlNode1 = xmlDoc.SelectSingleNode("business");
            XmlNode xmlNode2 = xmlNode1.SelectSingleNode("returncode");
            if ("0000" == xmlNode2.InnerText)
            {
                // The ZYFP branch keeps the reply's jshj as the invoice amount and copies each
                // line's values as sent. The other branch derives each line's JE and the invoice
                // total from tax-inclusive prices.
                if (_fplx == InvoiceType2.ZYFP)
                {
                    XmlNodeList xmlNodeList = xmlNode1.SelectNodes("fpxxHzb/fpxxHz");
                    if (xmlNodeList != null)
                    {
                        int num = 0;
                        foreach (XmlNode invoiceNode in xmlNodeList)
                        {
                            TaxAgentInvoice swdkFpxx = new TaxAgentInvoice();
                            // Sequential index starting at 0 for each reply, matching the grid row
                            // DisplayGrid will give this invoice.
                            swdkFpxx.index = num++;
                            swdkFpxx.fpxx = new InvoiceInfo();
                            swdkFpxx.fpxx.fphm = invoiceNode.SelectSingleNode("fphm").InnerText.Trim();
                            swdkFpxx.fpxx.fpdm = invoiceNode.SelectSingleNode("fpdm").InnerText.Trim();
                            swdkFpxx.fpxx.wspzhm = invoiceNode.SelectSingleNode("wspzhm").InnerText.Trim();
                            swdkFpxx.fpxx.kprq = invoiceNode.SelectSingleNode("kprq").InnerText.Trim();
                            swdkFpxx.fpxx.je = invoiceNode.SelectSingleNode("jshj").InnerText.Trim();
                            // NumberStyles.Float accepts an exponent, so "1.5E2" is stored back as
                            // "150". An empty jshj throws here, because unlike the other amounts
                            // it is not length-checked.
                            decimal num4 = Convert.ToDecimal(decimal.Parse(swdkFpxx.fpxx.je, NumberStyles.Float));
                            swdkFpxx.fpxx.je = num4.ToString();
                            decimal result;
                            // A negative total marks the invoice red, and CheckValidInvoice
                            // compares that flag against IsRed.
                            if (decimal.TryParse(swdkFpxx.fpxx.je, out result) && result < new decimal(0))
                                swdkFpxx.fpxx.isRed = true;
                            swdkFpxx.fpxx.sLv = invoiceNode.SelectSingleNode("sl").InnerText.Trim();
                            if (swdkFpxx.fpxx.sLv.Length > 0)
                            {
                                decimal num5 = Convert.ToDecimal(decimal.Parse(swdkFpxx.fpxx.sLv, NumberStyles.Float));
                                swdkFpxx.fpxx.sLv = num5.ToString();
                            }
                            swdkFpxx.fpxx.se = invoiceNode.SelectSingleNode("hjse").InnerText.Trim();
                            if (swdkFpxx.fpxx.se.Length > 0)
                            {
                                decimal num5 = Convert.ToDecimal(decimal.Parse(swdkFpxx.fpxx.se, NumberStyles.Float));
                                swdkFpxx.fpxx.se = num5.ToString();
                            }
                            swdkFpxx.fpxx.gfsh = invoiceNode.SelectSingleNode("gmfsh").InnerText.Trim();
                            swdkFpxx.fpxx.gfmc = invoiceNode.SelectSingleNode("gmfmc").InnerText.Trim();
                            swdkFpxx.fpxx.gfdzdh = invoiceNode.SelectSingleNode("gmfdzdh").InnerText.Trim();
                            swdkFpxx.fpxx.gfyhzh = invoiceNode.SelectSingleNode("gmfyhzh").InnerText.Trim();
                            swdkFpxx.fpxx.dkqysh = invoiceNode.SelectSingleNode("dkqysh").InnerText.Trim();
                            swdkFpxx.fpxx.dkqymc = invoiceNode.SelectSingleNode("dkqymc").InnerText.Trim();
                            swdkFpxx.fpxx.xfyhzh = invoiceNode.SelectSingleNode("xfyhzh").InnerText.Trim();
                            swdkFpxx.fpxx.bz = invoiceNode.SelectSingleNode("bz").InnerText.Trim();
                            swdkFpxx.fpxx.zgswjgdm = invoiceNode.SelectSingleNode("zgswjgdm").InnerText.Trim();
                            swdkFpxx.fpxx.zgswjgmc = invoiceNode.SelectSingleNode("zgswjgmc").InnerText.Trim();
                            swdkFpxx.fpxx.skr = invoiceNode.SelectSingleNode("skr").InnerText.Trim();
                            swdkFpxx.fpxx.fhr = invoiceNode.SelectSingleNode("fhr").InnerText.Trim();
                            swdkFpxx.fpxx.kpr = invoiceNode.SelectSingleNode("kpr").InnerText.Trim();
                            swdkFpxx.TaxpayerId = invoiceNode.SelectSingleNode("tsnsrsbh").InnerText.Trim();
                            swdkFpxx.IsIssued = invoiceNode.SelectSingleNode("sfykphz").InnerText.Trim();
                            // Only invoices flagged "Y", in any letter case, get a credit list,
                            // and that list requires the ykpHzqd element. For others ykfpDmHms is
                            // not assigned here, so DisplayGrid and btnConfirm_Click read it only
                            // when IsIssued is exactly "Y".
                            if (swdkFpxx.IsIssued.ToUpper() == "Y")
                            {
                                XmlNode xmlNode5 = invoiceNode.SelectSingleNode("ykpHzqd");
                                XmlNodeList xmlNodeList1 = xmlNode5.SelectNodes("ykpDmHm");
                                swdkFpxx.ykfpDmHms = new List<OriginalInvoiceCode>();
                                foreach (XmlNode xmlNode6 in xmlNodeList1)
                                {
                                    OriginalInvoiceCode ykfpDmHm = new OriginalInvoiceCode();
                                    ykfpDmHm.InvoiceCode = xmlNode6.SelectSingleNode("kpgcfpdm").InnerText.Trim();
                                    ykfpDmHm.InvoiceNumber = xmlNode6.SelectSingleNode("kpgcfphm").InnerText.Trim();
                                    swdkFpxx.ykfpDmHms.Add(ykfpDmHm);
                                }
                            }
                            XmlNode xmlNode7 = invoiceNode.SelectSingleNode("fyxmxxs");
                            XmlNodeList xmlNodeList2 = xmlNode7.SelectNodes("fyxmxx");
                            if (xmlNodeList2 != null)
                            {
                                int num5 = 0;
                                string str1 = "";
                                string str2 = "";
                                string str3 = "";
                                string str4 = "";
                                string str5 = "";
                                string str6 = "";
                                string str7 = "";
                                string str8 = "";
                                // Lines are numbered from 1 in the XH field; the list is rebuilt
                                // per invoice.
                                swdkFpxx.fpxx.Mxxx = new List<Dictionary<InvoiceItemField, string>>();
                                foreach (XmlNode xmlNode5 in xmlNodeList2)
                                {
                                    str1 = xmlNode5.SelectSingleNode("spmc").InnerText.Trim();
                                    str2 = xmlNode5.SelectSingleNode("ggxh").InnerText.Trim();
                                    str3 = xmlNode5.SelectSingleNode("spdw").InnerText.Trim();
                                    // Both the SL field and the SLV field are read from the same
                                    // "sl" element of the line.
                                    str4 = xmlNode5.SelectSingleNode("sl").InnerText.Trim();
                                    if (str4.Length > 0)
                                    {
                                        decimal num6 = Convert.ToDecimal(decimal.Parse(str4, NumberStyles.Float));
                                        str4 = num6.ToString();
                                    }
                                    str5 = xmlNode5.SelectSingleNode("je").InnerText.Trim();
                                    if (str5.Length > 0)
                                    {
                                        decimal num6 = Convert.ToDecimal(decimal.Parse(str5, NumberStyles.Float));
                                        str5 = num6.ToString();
                                    }
                                    str6 = xmlNode5.SelectSingleNode("hsdj").InnerText.Trim();
                                    if (str6.Length > 0)
                                    {
                                        decimal num6 = Convert.ToDecimal(decimal.Parse(str6, NumberStyles.Float));
                                        str6 = num6.ToString();
                                    }
                                    str7 = xmlNode5.SelectSingleNode("sl").InnerText.Trim();
                                    if (str7.Length > 0)
                                    {
                                        decimal num6 = Convert.ToDecimal(decimal.Parse(str7, NumberStyles.Float));
                                        str7 = num6.ToString();
                                    }
                                    str8 = xmlNode5.SelectSingleNode("se").InnerText.Trim();
                                    if (str8.Length > 0)
                                    {
                                        decimal num6 = Convert.ToDecimal(decimal.Parse(str8, NumberStyles.Float));
                                        str8 = num6.ToString();
                                    }
                                    Dictionary<InvoiceItemField, string> dictionary = new Dictionary<InvoiceItemField, string>();
                                    num5 = num5 + 1;
                                    dictionary.Add(InvoiceItemField.XH, num5.ToString());
                                    dictionary.Add(InvoiceItemField.SPMC, str1);
                                    // In this branch JE takes the line's hsdj value and DJ takes
                                    // its je value. A zero quantity or zero DJ is blanked, so "0"
                                    // is stored as an empty string.
                                    dictionary[InvoiceItemField.JE] = str6;
                                    dictionary[InvoiceItemField.SLV] = str7;
                                    dictionary[InvoiceItemField.SE] = str8;
                                    dictionary[InvoiceItemField.GGXH] = str2;
                                    dictionary[InvoiceItemField.JLDW] = str3;
                                    dictionary[InvoiceItemField.SPBH] = string.Empty;
                                    dictionary[InvoiceItemField.SL] = str4;
                                    double result1;
                                    if (double.TryParse(str4, out result1) && result1 == 0.0)
                                        dictionary[InvoiceItemField.SL] = string.Empty;
                                    dictionary[InvoiceItemField.DJ] = str5;
                                    double result2;
                                    if (double.TryParse(str5, out result2) && result2 == 0.0)
                                        dictionary[InvoiceItemField.DJ] = string.Empty;
                                    // For blue invoices a line whose JE text contains a minus sign
                                    // gets FPHXZ "1"; red invoices always get "0".
                                    if (!swdkFpxx.fpxx.isRed)
                                        dictionary[InvoiceItemField.FPHXZ] = str6.Contains("-") ? "1" : "0";
                                    else
                                        dictionary[InvoiceItemField.FPHXZ] = "0";
                                    dictionary[InvoiceItemField.HSJBZ] = "0";
                                    dictionary[InvoiceItemField.FLBM] = "";
                                    dictionary[InvoiceItemField.SPSM] = "";
                                    dictionary[InvoiceItemField.XSYH] = "0";
                                    dictionary[InvoiceItemField.YHSM] = "";
                                    dictionary[InvoiceItemField.LSLVBS] = "";
                                    dictionary[InvoiceItemField.KCE] = "0";
                                    // When the remark contains the 月份: marker, KCE becomes the
                                    // text that starts five characters after the marker and runs
                                    // up to the next CRLF; otherwise KCE stays "0". A marker with
                                    // no CRLF after it takes the text up to the end of the remark.
                                    if (swdkFpxx.fpxx.bz.Contains("月份:"))
                                    {
                                        int startIndex1 = swdkFpxx.fpxx.bz.IndexOf("月份:");
                                        int startIndex2 = swdkFpxx.fpxx.bz.IndexOf("\r\n", startIndex1);
                                        if (startIndex2 < 0)
                                            startIndex2 = swdkFpxx.fpxx.bz.Length;
                                        string str9 = swdkFpxx.fpxx.bz.Substring(startIndex1 + 5, startIndex2 - startIndex1 - 5);
                                        dictionary[InvoiceItemField.KCE] = str9;
                                    }
                                    swdkFpxx.fpxx.Mxxx.Add(dictionary);
                                }
                            }
                            this.swdkFpxxList.Add(swdkFpxx);
                        }
                    }
                }
                else
                {
                    XmlNodeList xmlNodeList = xmlNode1.SelectNodes("fpxxHzb/fpxxHz");
                    if (xmlNodeList != null)
                    {
                        int num = 0;
                        foreach (XmlNode invoiceNode in xmlNodeList)
                        {
                            TaxAgentInvoice swdkFpxx = new TaxAgentInvoice();
                            swdkFpxx.index = num++;
                            swdkFpxx.fpxx = new InvoiceInfo();
                            swdkFpxx.fpxx.fphm = invoiceNode.SelectSingleNode("fphm").InnerText.Trim();
                            swdkFpxx.fpxx.fpdm = invoiceNode.SelectSingleNode("fpdm").InnerText.Trim();
                            swdkFpxx.fpxx.wspzhm = invoiceNode.SelectSingleNode("wspzhm").InnerText.Trim();
                            // This branch also reads the invoice type and the void flag, and
                            // requires both elements to be present.
                            swdkFpxx.InvoiceType = invoiceNode.SelectSingleNode("swdkfplx").InnerText.Trim();
                            swdkFpxx.VoidFlag = invoiceNode.SelectSingleNode("zfzhbz").InnerText.Trim();
                            swdkFpxx.fpxx.kprq = invoiceNode.SelectSingleNode("kprq").InnerText.Trim();
                            swdkFpxx.fpxx.je = invoiceNode.SelectSingleNode("jshj").InnerText.Trim();
                            decimal num4 = Convert.ToDecimal(decimal.Parse(swdkFpxx.fpxx.je, NumberStyles.Float));
                            swdkFpxx.fpxx.je = num4.ToString();
                            // Running sum of the derived line JE values; it replaces the invoice's
                            // je once all lines are read.
                            decimal result1 = new decimal(0);
                            decimal result2;
                            if (decimal.TryParse(swdkFpxx.fpxx.je, out result2) && result2 < new decimal(0))
                                swdkFpxx.fpxx.isRed = true;
                            swdkFpxx.fpxx.sLv = invoiceNode.SelectSingleNode("sl").InnerText.Trim();
                            if (swdkFpxx.fpxx.sLv.Length > 0)
                            {
                                decimal num5 = Convert.ToDecimal(decimal.Parse(swdkFpxx.fpxx.sLv, NumberStyles.Float));
                                swdkFpxx.fpxx.sLv = num5.ToString();
                            }
                            double result4;
                            // A parsed tax rate equal to 0.015 sets this invoice's zyfpLx; any
                            // other rate leaves it unset.
                            if (double.TryParse(swdkFpxx.fpxx.sLv, out result4) && result4 == 0.015)
                                swdkFpxx.fpxx.zyfpLx = ZYFP_LX.ZZSXGDSCJSPHZ;
                            swdkFpxx.fpxx.se = invoiceNode.SelectSingleNode("hjse").InnerText.Trim();
                            if (swdkFpxx.fpxx.se.Length > 0)
                            {
                                decimal num5 = Convert.ToDecimal(decimal.Parse(swdkFpxx.fpxx.se, NumberStyles.Float));
                                swdkFpxx.fpxx.se = num5.ToString();
                            }
                            swdkFpxx.fpxx.gfsh = invoiceNode.SelectSingleNode("gmfsh").InnerText.Trim();
                            swdkFpxx.fpxx.gfmc = invoiceNode.SelectSingleNode("gmfmc").InnerText.Trim();
                            swdkFpxx.fpxx.gfdzdh = invoiceNode.SelectSingleNode("gmfdzdh").InnerText.Trim();
                            swdkFpxx.fpxx.gfyhzh = invoiceNode.SelectSingleNode("gmfyhzh").InnerText.Trim();
                            swdkFpxx.fpxx.dkqysh = invoiceNode.SelectSingleNode("dkqysh").InnerText.Trim();
                            swdkFpxx.fpxx.dkqymc = invoiceNode.SelectSingleNode("dkqymc").InnerText.Trim();
                            swdkFpxx.fpxx.xfdzdh = invoiceNode.SelectSingleNode("xfdzdh").InnerText.Trim();
                            swdkFpxx.fpxx.xfyhzh = invoiceNode.SelectSingleNode("xfyhzh").InnerText.Trim();
                            swdkFpxx.fpxx.bz = invoiceNode.SelectSingleNode("bz").InnerText.Trim();
                            swdkFpxx.fpxx.skr = invoiceNode.SelectSingleNode("skr").InnerText.Trim();
                            swdkFpxx.fpxx.fhr = invoiceNode.SelectSingleNode("fhr").InnerText.Trim();
                            swdkFpxx.IsIssued = invoiceNode.SelectSingleNode("sfykphz").InnerText.Trim();
                            if (swdkFpxx.IsIssued.ToUpper() == "Y")
                            {
                                XmlNode xmlNode5 = invoiceNode.SelectSingleNode("ykpHzqd");
                                XmlNodeList xmlNodeList1 = xmlNode5.SelectNodes("ykpDmHm");
                                swdkFpxx.ykfpDmHms = new List<OriginalInvoiceCode>();
                                foreach (XmlNode xmlNode6 in xmlNodeList1)
                                {
                                    OriginalInvoiceCode ykfpDmHm = new OriginalInvoiceCode();
                                    ykfpDmHm.InvoiceCode = xmlNode6.SelectSingleNode("kpgcfpdm").InnerText.Trim();
                                    ykfpDmHm.InvoiceNumber = xmlNode6.SelectSingleNode("kpgcfphm").InnerText.Trim();
                                    swdkFpxx.ykfpDmHms.Add(ykfpDmHm);
                                }
                            }
                            XmlNode xmlNode7 = invoiceNode.SelectSingleNode("fyxmxxs");
                            XmlNodeList xmlNodeList2 = xmlNode7.SelectNodes("fyxmxx");
                            if (xmlNodeList2 != null)
                            {
                                int num5 = 0;
                                string str1 = "";
                                string str2 = "";
                                string str3 = "";
                                string str4 = "";
                                string str5 = "";
                                string str6 = "";
                                string str7 = "";
                                string str8 = "";
                                swdkFpxx.fpxx.Mxxx = new List<Dictionary<InvoiceItemField, string>>();
                                foreach (XmlNode xmlNode5 in xmlNodeList2)
                                {
                                    str1 = xmlNode5.SelectSingleNode("spmc").InnerText.Trim();
                                    str2 = xmlNode5.SelectSingleNode("ggxh").InnerText.Trim();
                                    str3 = xmlNode5.SelectSingleNode("spdw").InnerText.Trim();
                                    str4 = xmlNode5.SelectSingleNode("sl").InnerText.Trim();
                                    if (str4.Length > 0)
                                    {
                                        decimal num6 = Convert.ToDecimal(decimal.Parse(str4, NumberStyles.Float));
                                        str4 = num6.ToString();
                                    }
                                    // Here DJ comes from hjje and the tax-inclusive price skjhsdj.
                                    // Both skjhsdj and se must be non-empty numbers, because the
                                    // subtraction below parses them without a length check.
                                    str5 = xmlNode5.SelectSingleNode("hjje").InnerText.Trim();
                                    if (str5.Length > 0)
                                    {
                                        decimal num6 = Convert.ToDecimal(decimal.Parse(str5, NumberStyles.Float));
                                        str5 = num6.ToString();
                                    }
                                    str6 = xmlNode5.SelectSingleNode("skjhsdj").InnerText.Trim();
                                    if (str6.Length > 0)
                                    {
                                        decimal num6 = Convert.ToDecimal(decimal.Parse(str6, NumberStyles.Float));
                                        str6 = num6.ToString();
                                    }
                                    str7 = xmlNode5.SelectSingleNode("sl").InnerText.Trim();
                                    if (str7.Length > 0)
                                    {
                                        decimal num6 = Convert.ToDecimal(decimal.Parse(str7, NumberStyles.Float));
                                        str7 = num6.ToString();
                                    }
                                    str8 = xmlNode5.SelectSingleNode("se").InnerText.Trim();
                                    if (str8.Length > 0)
                                    {
                                        decimal num6 = Convert.ToDecimal(decimal.Parse(str8, NumberStyles.Float));
                                        str8 = num6.ToString();
                                    }
                                    Dictionary<InvoiceItemField, string> dictionary = new Dictionary<InvoiceItemField, string>();
                                    num5 = num5 + 1;
                                    dictionary.Add(InvoiceItemField.XH, num5.ToString());
                                    dictionary.Add(InvoiceItemField.SPMC, str1);
                                    // Line JE is price minus tax, so skjhsdj 103 with se 3 gives
                                    // JE 100, and the value is added to the invoice total.
                                    string str10 = decimal.Subtract(decimal.Parse(str6), decimal.Parse(str8)).ToString();
                                    result1 = result1 + decimal.Parse(str10);
                                    dictionary.Add(InvoiceItemField.JE, str10);
                                    dictionary[InvoiceItemField.SLV] = str7;
                                    dictionary[InvoiceItemField.SE] = str8;
                                    dictionary[InvoiceItemField.GGXH] = str2;
                                    dictionary[InvoiceItemField.JLDW] = str3;
                                    dictionary[InvoiceItemField.SPBH] = string.Empty;
                                    dictionary[InvoiceItemField.SL] = str4;
                                    double result5;
                                    if (double.TryParse(str4, out result5) && result5 == 0.0)
                                        dictionary[InvoiceItemField.SL] = string.Empty;
                                    dictionary[InvoiceItemField.DJ] = str5;
                                    double result6;
                                    if (double.TryParse(str5, out result6) && result6 == 0.0)
                                        dictionary[InvoiceItemField.DJ] = string.Empty;
                                    if (!swdkFpxx.fpxx.isRed)
                                        dictionary[InvoiceItemField.FPHXZ] = str10.Contains("-") ? "1" : "0";
                                    else
                                        dictionary[InvoiceItemField.FPHXZ] = "0";
                                    // Marks these lines tax-inclusive with "1" and leaves XSYH
                                    // blank, whereas the ZYFP branch uses "0" for both.
                                    dictionary[InvoiceItemField.HSJBZ] = "1";
                                    dictionary[InvoiceItemField.FLBM] = "";
                                    dictionary[InvoiceItemField.SPSM] = "";
                                    dictionary[InvoiceItemField.XSYH] = "";
                                    dictionary[InvoiceItemField.YHSM] = "";
                                    dictionary[InvoiceItemField.LSLVBS] = "";
                                    dictionary[InvoiceItemField.KCE] = "0";
                                    if (swdkFpxx.fpxx.bz.Contains("月份:"))
                                    {
                                        int startIndex1 = swdkFpxx.fpxx.bz.IndexOf("月份:");
                                        int startIndex2 = swdkFpxx.fpxx.bz.IndexOf("\r\n", startIndex1);
                                        if (startIndex2 < 0)
                                            startIndex2 = swdkFpxx.fpxx.bz.Length;
                                        string str9 = swdkFpxx.fpxx.bz.Substring(startIndex1 + 5, startIndex2 - startIndex1 - 5);
                                        dictionary[InvoiceItemField.KCE] = str9;
                                    }
                                    swdkFpxx.fpxx.Mxxx.Add(dictionary);
                                }
                                // The invoice amount becomes the sum of line JE values with two
                                // decimals, e.g. lines of 100 and 50 give "150.00". isRed was
                                // already decided from jshj above, so this total does not change
                                // it.
                                swdkFpxx.fpxx.je = result1.ToString("#0.00");
                            }
                            this.swdkFpxxList.Add(swdkFpxx);
                        }
                    }
                }
            }
            else
            {
                // The failure text comes from returnmsg and is shown in place of the results; the
                // list stays empty.
                XmlNode xmlNode5 = xmlNode1.SelectSingleNode("returnmsg");
                if (xmlNode5.InnerText != null)
                    MessageManager.ShowMsgBox("查询返回错误！{0}", xmlNode5.InnerText);
                else
                    MessageManager.ShowMsgBox("网络连接超时或网络异常，请稍后重试！");
            }
        }

        /// <summary>
        /// Scans the whole list and returns the last entry whose index matches. With no match it
        /// returns a freshly constructed TaxAgentInvoice instead of null.
        /// </summary>
        private TaxAgentInvoice GetCurrentSwdkFpxx(int index)
        {
            TaxAgentInvoice swdkFpxx1 = new TaxAgentInvoice();
            foreach (TaxAgentInvoice swdkFpxx2 in this.swdkFpxxList)
            {
                if (swdkFpxx2.index == index)
                    swdkFpxx1 = swdkFpxx2;
            }
            return swdkFpxx1;
        }

        /// <summary>
        /// Builds the request document with a UTF-8 declaration and returns it as text, including
        /// that declaration.
        /// </summary>
        private string SetReqParamToInternet()
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlDeclaration xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDocument.AppendChild(xmlDeclaration);
            XmlNode xmlNode;
            // ZYFP queries use the fpxxHzcxReq root and every other kind uses zyfpFpxxHzcxReq. The
            // five child elements are the same for both.
            if (this._fplx == InvoiceType2.ZYFP)
                xmlNode = xmlDocument.CreateElement("fpxxHzcxReq");
            else
                xmlNode = xmlDocument.CreateElement("zyfpFpxxHzcxReq");
            XmlNode xmlNode1 = xmlDocument.CreateElement("cxrqq");
            XmlNode newChild1 = xmlDocument.CreateElement("cxrqz");
            XmlNode newChild2 = xmlDocument.CreateElement("dkqysh");
            XmlNode newChild3 = xmlDocument.CreateElement("fphm");
            XmlNode newChild4 = xmlDocument.CreateElement("zyfplx");
            // Dates are sent as yyyy-MM-dd, the same format used for the start-versus-end check.
            xmlNode1.InnerText = this.dpBegin.Value.ToString("yyyy-MM-dd");
            newChild1.InnerText = this.dpEnd.Value.ToString("yyyy-MM-dd");
            // The code box fills dkqysh and the number box fills fphm, both trimmed. Either may be
            // empty, because validation only needs one of them.
            newChild2.InnerText = this.txtinvCode.Text.Trim();
            newChild3.InnerText = this.txtinvNo.Text.Trim();
            // zyfplx is sent as the fixed value "10" regardless of the invoice kind.
            newChild4.InnerText = "10";
            xmlDocument.AppendChild(xmlNode);
            xmlNode.AppendChild(xmlNode1);
            xmlNode.AppendChild(newChild1);
            xmlNode.AppendChild(newChild2);
            xmlNode.AppendChild(newChild3);
            xmlNode.AppendChild(newChild4);
            return xmlDocument.InnerXml;
        }
    }
}
