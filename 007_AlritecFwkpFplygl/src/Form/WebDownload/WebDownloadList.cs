/*
 * Asks the tax service which invoice volumes can still be downloaded and lets the user pick which
 * ones to take. The constructor builds the controls from an XML layout and records the invoice
 * types the company may use in availableType. It also presets the date pickers from the tax card.
 * Btn_continue builds the request in RequestListInput and sends it. ParseMsg then filters the
 * reply by type and against volumes already on the card, and the sorted result is bound to the
 * grid by showGridView. Btn_OK copies the ticked rows into reqInvList and closes with
 * DialogResult.OK, so the caller reads reqInvList only after that result.
 */
namespace Alritec.Fwkp.Fplygl.Form.WebDownload
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Windows.Forms;
    using System.Xml;
    using Alritec.FTaxBase;
    using Alritec.Framework.Plugin.Core;
    using Alritec.Framework.Plugin.Core.Controls;
    using Alritec.Framework.Plugin.Core.Https;
    using Alritec.Framework.Plugin.Core.Util;
    using Alritec.Fwkp.Fplygl.Common;
    using log4net;
    using System.IO;
    using InvoiceVolume.Utilities;

    /// <summary>
    /// 网上发票下载查询窗口
    /// </summary>
    public class WebDownloadList : DockForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Builds the form's controls from the XML file named in InitializeComponent. The control
        /// fields below are fetched from it by name, so they are null until InitComponent has run.
        /// </summary>
        protected XmlComponentLoader xmlComponentLoader1;

        private System.Windows.Forms.DateTimePicker Dtp_start;
        private System.Windows.Forms.DateTimePicker Dtp_end;
        private AlritecCHK Cbtn_starttime;
        private AlritecCHK Cbtn_endtime;
        private AlritecBTN Btn_continue;
        private AlritecBTN Btn_cancel;
        private AlritecBTN Btn_OK;
        private CustomStyleDataGrid gkbzDataGridView;

        /// <summary>
        /// Filled by CheckAndAdd with the ticked volumes and read by the caller after
        /// DialogResult.OK. It is cleared at the start of every query and every confirm.
        /// </summary>
        public List<InvVolumeApp> reqInvList = new List<InvVolumeApp>();
        /// <summary>
        /// Invoice type codes the company may use, filled once by the constructor. ParseMsg drops
        /// every returned volume whose InvType is not in this list.
        /// </summary>
        public List<int> availableType = new List<int>();
        /// <summary>
        /// Folder under the configured LogsPath where the request and response XML are saved when
        /// isLogged is true.
        /// </summary>
        private string diskMsgPath = Path.Combine(PropertyUtil.GetValue("LogsPath"), "MsgLog");
        private bool isLogged = false;
        private ILog Log = LogUtil.GetLogger<WebDownloadList>();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the loader control is created here. The grid, buttons, checkboxes and date pickers
        /// all come from the XML layout at XMLPath.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebDownloadList));
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(640, 330);
            this.xmlComponentLoader1.TabIndex = 3;
            this.xmlComponentLoader1.XMLPath = "SingleStockForm/SingleStockForm.xml";
            // 
            // WebDownloadList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 330);
            this.Controls.Add(this.xmlComponentLoader1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Name = "WebDownloadList";
            this.TabText = "WebDownloadList";
            this.Text = "发票下载查询";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The named columns must already exist in the layout's grid, because a missing name makes
        /// Columns[...] return null and the property set throws. Only Isfilled stays editable. The
        /// fill weights total 90, so InvType takes 25/90 of the width and Isfilled 10/90.
        /// </summary>
        private void SetGridProperty()
        {
            this.gkbzDataGridView.AllowUserToDeleteRows = false;//这里需要这样 因为弹出窗口和设置界面不一样
            this.gkbzDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;    // 每列的FillWeight参数的值共用 1 的空间
            this.gkbzDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            this.gkbzDataGridView.Columns["InvType"].ReadOnly = true;
            this.gkbzDataGridView.Columns["TypeCode"].ReadOnly = true;
            this.gkbzDataGridView.Columns["HeadCode"].ReadOnly = true;
            this.gkbzDataGridView.Columns["Number"].ReadOnly = true;

            this.gkbzDataGridView.Columns["Isfilled"].FillWeight = 10f;
            this.gkbzDataGridView.Columns["InvType"].FillWeight = 25f;
            this.gkbzDataGridView.Columns["TypeCode"].FillWeight = 20f;
            this.gkbzDataGridView.Columns["HeadCode"].FillWeight = 20f;
            this.gkbzDataGridView.Columns["Number"].FillWeight = 15f;
        }

        /// <summary>
        /// The order matters: the loader must exist before the lookups, the handlers need the
        /// looked-up controls, and SetGridProperty needs the grid.
        /// </summary>
        private void InitComponent()
        {
            InitializeComponent();

            Dtp_start = xmlComponentLoader1.GetControlByName<DateTimePicker>("Dtp_start");
            Dtp_end = xmlComponentLoader1.GetControlByName<DateTimePicker>("Dtp_end");
            Cbtn_starttime = xmlComponentLoader1.GetControlByName<AlritecCHK>("Cbtn_starttime");
            Cbtn_endtime = xmlComponentLoader1.GetControlByName<AlritecCHK>("Cbtn_endtime");
            Btn_continue = xmlComponentLoader1.GetControlByName<AlritecBTN>("Btn_continue");
            Btn_cancel = xmlComponentLoader1.GetControlByName<AlritecBTN>("Btn_cancel");
            Btn_OK = xmlComponentLoader1.GetControlByName<AlritecBTN>("Btn_OK");
            gkbzDataGridView = xmlComponentLoader1.GetControlByName<CustomStyleDataGrid>("gkbzDataGridView");

            Cbtn_starttime.CheckedChanged += new EventHandler(this.Cbtn_starttime_CheckedChanged);
            Cbtn_endtime.CheckedChanged += new EventHandler(this.Cbtn_endtime_CheckedChanged);
            Btn_continue.Click += new EventHandler(this.Btn_continue_Click);
            Btn_cancel.Click += new EventHandler(this.Btn_cancel_Click);
            Btn_OK.Click += new EventHandler(this.Btn_OK_Click);
            
            this.SetGridProperty();
        }

        public WebDownloadList()
        {
            InitComponent();
            InitAvailableInvType();

            DateTime p_StartTime = DateTime.Now;
            DateTime p_EndTime = DateTime.Now;
            // Presets both pickers from the tax card's month range, so a date box that is ticked
            // later starts from that range.
            InvoiceHelper.GetCardMonthRange(out p_StartTime, out p_EndTime);
            Dtp_start.Value = p_StartTime;
            Dtp_end.Value = p_EndTime;

            // OK stays disabled until showGridView binds at least one volume.
            Btn_OK.Enabled = false;
        }

        /// <summary>
        /// Each QYLX flag that is set adds one type code. With all five flags set the list is 0, 2,
        /// 11, 12, 41. ParseMsg compares these codes with each returned InvType.
        /// </summary>
        private void InitAvailableInvType()
        {
            if (TaxCardInstance.QYLX.ISZYFP)
            {
                availableType.Add(0);
            }
            if (TaxCardInstance.QYLX.ISPTFP)
            {
                availableType.Add(2);
            }
            if (TaxCardInstance.QYLX.ISHY)
            {
                availableType.Add(11);
            }
            if (TaxCardInstance.QYLX.ISJDC)
            {
                availableType.Add(12);
            }
            if (TaxCardInstance.QYLX.ISPTFPJSP)
            {
                availableType.Add(41);
            }
        }

        /// <summary>
        /// 生成发票下载查询的请求报文
        /// </summary>
        public string RequestListInput()
        {
            // Builds Request/Details with the taxpayer, machine and type-control values, the
            // optional dates and Property. The declaration names GBK, and it is included in the
            // InnerXml that is returned.
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
            xmlDoc.PreserveWhitespace = false;
            xmlDoc.AppendChild(xmldecl);
            XmlElement Request = xmlDoc.CreateElement("Request");
            xmlDoc.AppendChild(Request);

            //开始写入报文
            XmlElement Details = xmlDoc.CreateElement("Details");
            Request.AppendChild(Details);

            XmlElement TaxCode = xmlDoc.CreateElement("TaxCode");
            TaxCode.InnerText = this.TaxCardInstance.TaxCode;
            Details.AppendChild(TaxCode);

            XmlElement Machine = xmlDoc.CreateElement("Machine");
            Machine.InnerText = this.TaxCardInstance.Machine.ToString();
            Details.AppendChild(Machine);

            XmlElement FPLXList = xmlDoc.CreateElement("FPLXList");
            FPLXList.InnerText = this.TaxCardInstance.GetInvControlNum();
            Details.AppendChild(FPLXList);

            XmlElement DriverVersion = xmlDoc.CreateElement("DriverVersion");
            DriverVersion.InnerText = this.TaxCardInstance.StateInfo.DriverVersion;
            Details.AppendChild(DriverVersion);

            XmlElement BeginTime = xmlDoc.CreateElement("BeginTime");
            // An unticked box still sends an empty BeginTime element rather than leaving it out. A
            // ticked one sends eight digits, year then month then day.
            if (this.Cbtn_starttime.Checked)
            {
                BeginTime.InnerText = this.Dtp_start.Value.ToString("yyyyMMdd");
            }
            else
            {
                BeginTime.InnerText = string.Empty;
            }
            Details.AppendChild(BeginTime);

            XmlElement EndTime = xmlDoc.CreateElement("EndTime");
            if (this.Cbtn_endtime.Checked)
            {
                EndTime.InnerText = this.Dtp_end.Value.ToString("yyyyMMdd");
            }
            else
            {
                EndTime.InnerText = string.Empty;
            }
            Details.AppendChild(EndTime);

            XmlElement Property = xmlDoc.CreateElement("Property");
            Property.InnerText = this.TaxCardInstance.SQInfo.DHYBZ;
            Details.AppendChild(Property);

            xmlDoc.PreserveWhitespace = true;

            // Saving happens only when isLogged is true. Save throws if the DownloadTeset folder
            // under diskMsgPath does not exist.
            if (this.isLogged)
            {
                xmlDoc.Save(diskMsgPath + "/DownloadTeset/test_request.xml");
            }

            return xmlDoc.InnerXml;
        }

        /// <summary>
        /// 解析报文
        /// </summary>
        /// <returns></returns>
        private List<InvVolumeApp> ParseMsg(XmlDocument xmlDoc)
        {
            XmlNode code;
            XmlNode desc;

            // Response/Code must be present, or reading code.InnerText throws. Only "0000" counts
            // as success. Any other code shows the code and the optional Mess text and returns an
            // empty list.
            code = xmlDoc.SelectSingleNode("Response/Code");
            desc = xmlDoc.SelectSingleNode("Response/Mess");

            List<InvVolumeApp> ListModel = new List<InvVolumeApp>();

            if (code.InnerText.Equals("0000"))
            {
                InvVolumeApp model_Fpjzfp = null;       //税控服务器返回的增值税发票
                InvVolumeApp model_PT = null;
                UnlockInvoice unlockInv = null;
                // Fetches the card's current volume for kinds 0 and 11. A volume is copied only
                // when its Buffer holds one. Otherwise the reference stays null and that group
                // skips the repeat check, so every returned volume of that group is kept.
                unlockInv = this.TaxCardInstance.NInvGetUnlockInvoice(0);
                if (!InvoiceHelper.IsEmptyBuffer(unlockInv.Buffer))
                {
                    model_Fpjzfp = new InvVolumeApp();
                    model_Fpjzfp.InvType = Convert.ToByte(unlockInv.Kind);
                    model_Fpjzfp.TypeCode = unlockInv.TypeCode;
                    model_Fpjzfp.HeadCode = Convert.ToUInt32(unlockInv.Number);
                    model_Fpjzfp.Number = Convert.ToUInt16(unlockInv.Count);
                }
                unlockInv = this.TaxCardInstance.NInvGetUnlockInvoice(11);
                if (!InvoiceHelper.IsEmptyBuffer(unlockInv.Buffer))
                {
                    model_PT = new InvVolumeApp();
                    model_PT.InvType = Convert.ToByte(unlockInv.Kind);
                    model_PT.TypeCode = unlockInv.TypeCode;
                    model_PT.HeadCode = Convert.ToUInt32(unlockInv.Number);
                    model_PT.Number = Convert.ToUInt16(unlockInv.Count);
                }

                XmlNode Body_Node = xmlDoc.SelectSingleNode("Response/Body");
                XmlNodeList nl_body_node = Body_Node.ChildNodes;
                // Every Body child is cast to XmlElement, so a text or comment node there throws
                // InvalidCastException. Only FPLB elements become volumes.
                foreach (XmlNode xn2 in nl_body_node)
                {
                    XmlElement xe2 = (XmlElement)xn2;
                    if (xe2.Name.Equals("FPLB"))//inv
                    {
                        bool isSkipped = false;
                        InvVolumeApp model = new InvVolumeApp();
                        XmlNodeList nl_cells = xe2.ChildNodes;//获得xe2节点的所有子节点 可能是InvType、TypeCode、Number、HeadCode、Date
                        foreach (XmlNode xn3 in nl_cells)
                        {
                            // The cells are read in document order. An InvType outside
                            // availableType breaks out at once and drops the volume. For example,
                            // with availableType {0, 2} an InvType of 11 is skipped.
                            // Convert.ToByte throws on text that is not a number from 0 to 255.
                            if (xn3.Name.Equals("InvType"))//invtype
                            {
                                int invType = Convert.ToByte(xn3.InnerText);
                                if (-1 == availableType.IndexOf(invType))
                                {
                                    isSkipped = true;
                                    break;
                                }
                                model.InvType = Convert.ToByte(xn3.InnerText);
                            }
                            else if (xn3.Name.Equals("TypeCode"))//typecode
                            {
                                model.TypeCode = xn3.InnerText;
                            }
                            else if (xn3.Name.Equals("HeadCode"))//headcode
                            {
                                model.HeadCode = Convert.ToUInt32(xn3.InnerText);
                            }
                            else if (xn3.Name.Equals("Number"))//number
                            {
                                model.Number = Convert.ToUInt16(xn3.InnerText);
                            }
                            else if (xn3.Name.Equals("Date"))//Date
                            {
                                // The text must hold at least 14 digits, year(4) month(2) day(2)
                                // hour(2) minute(2) second(2). Shorter text makes Substring throw,
                                // and impossible values make the DateTime constructor throw.
                                String dates = xn3.InnerText;
                                int year = Convert.ToInt32(dates.Substring(0, 4));
                                int month = Convert.ToInt32(dates.Substring(4, 2));
                                int day = Convert.ToInt32(dates.Substring(6, 2));
                                int hour = Convert.ToInt32(dates.Substring(8, 2));
                                int minute = Convert.ToInt32(dates.Substring(10, 2));
                                int second = Convert.ToInt32(dates.Substring(12, 2));
                                DateTime date = new DateTime(year, month, day, hour, minute, second);
                                model.BuyDate = date;
                            }
                        }
                        // A volume is kept if it is a normal type that does not repeat the card's
                        // kind-0 volume, or a lockable type that does not repeat the kind-11
                        // volume. A normal type that repeats still falls through to the lockable
                        // test. A type that is neither normal nor lockable is dropped.
                        if (!isSkipped)
                        {
                            if (InvoiceHelper.IsNormalInvType(model.InvType)
                                && ((model_Fpjzfp == null) || !DownloadCommon.CheckRepeat(model_Fpjzfp, model)))
                            {
                                ListModel.Add(model);
                            }
                            else if (InvoiceHelper.IsLockableInvType(model.InvType)
                                && ((model_PT == null) || !DownloadCommon.CheckRepeat(model_PT, model)))
                            {
                                ListModel.Add(model);
                            }
                        }
                    }
                }

                return ListModel;
            }
            else
            {
                MessageManager.ShowMsgBox(code.InnerText + "服务器错误！" + (desc == null ? string.Empty : desc.InnerText));
                return ListModel;
            }
        }

        /// <summary>
        /// Rebuilds reqInvList from the ticked rows. The display strings are turned back into
        /// values: the type name goes back to its code through ParseInvTypeCode, and the formatted
        /// HeadCode goes back to a uint. The (bool) cast needs Isfilled to hold a value, and
        /// showGridView always sets it. With nothing ticked it shows a prompt and returns false, so
        /// the form stays open.
        /// </summary>
        private bool CheckAndAdd()
        {
            this.reqInvList.Clear();
            foreach (DataGridViewRow dr in gkbzDataGridView.Rows)
            {
                if ((bool)dr.Cells["Isfilled"].Value)
                {
                    InvVolumeApp inv = new InvVolumeApp();
                    inv.InvType = InvoiceHelper.ParseInvTypeCode(dr.Cells["InvType"].Value.ToString());
                    inv.TypeCode = dr.Cells["TypeCode"].Value.ToString();
                    inv.HeadCode = Convert.ToUInt32(dr.Cells["HeadCode"].Value.ToString());
                    inv.Number = Convert.ToUInt16(dr.Cells["Number"].Value.ToString());
                    this.reqInvList.Add(inv);
                }
            }
            if (this.reqInvList.Count > 0)
            {
                return true;
            }
            else
            {
                MessageManager.ShowMsgBox("请选择下载的发票范围！");
                return false;
            }
        }
        /// <summary>
        /// The picker is usable only while its box is ticked. RequestListInput reads the box, not
        /// the picker state.
        /// </summary>
        private void Cbtn_endtime_CheckedChanged(object sender, EventArgs e)
        {
            this.Dtp_end.Enabled = this.Cbtn_endtime.Checked;
        }
        private void Cbtn_starttime_CheckedChanged(object sender, EventArgs e)
        {
            this.Dtp_start.Enabled = this.Cbtn_starttime.Checked;
        }
        /// <summary>
        /// The form closes with OK only after at least one row is ticked, and reqInvList then holds
        /// those rows.
        /// </summary>
        private void Btn_OK_Click(object sender, EventArgs e)
        {
            if (CheckAndAdd())
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
        /// <summary>
        /// The caller sees DialogResult.No, not Cancel, and reqInvList may still hold an earlier
        /// selection.
        /// </summary>
        private void Btn_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.No;
            this.Close();
        }
        private void Btn_continue_Click(object sender, EventArgs e)
        {
            // Clears the earlier selection so that a stale reqInvList cannot survive a new query.
            // The order check runs only when both dates are ticked, because a single bound leaves
            // the range open.
            this.reqInvList.Clear();
            if (this.Cbtn_starttime.Checked && this.Cbtn_endtime.Checked)
            {
                if (this.Dtp_start.Value > this.Dtp_end.Value)
                {
                    MessageManager.ShowMsgBox("开始日期大于结束日期，请检查！");
                    return;
                }
            }
            string outMsg = string.Empty;
            int res;
            string inputMsg = RequestListInput();

            // A nonzero result means failure, and outMsg is then shown as the error text. On 0,
            // outMsg holds the response XML.
            res = HttpsSender.SendMsg("INVQUERY", inputMsg, ref outMsg);

            if (res != 0)
            {
                MessageManager.ShowMsgBox(outMsg);
            }
            else
            { 
                XmlDocument receDoc = new XmlDocument();
                // With no resolver, loading the reply never fetches external DTDs or entities.
                receDoc.XmlResolver = null;
                receDoc.LoadXml(outMsg);
                if (this.isLogged)
                {
                    receDoc.Save(diskMsgPath + "/DownloadTeset/test_downlist.xml");
                }
                List<InvVolumeApp> ListModel = ParseMsg(receDoc);

                // Sorts ascending by InvType, then by TypeCode read as a number, then by HeadCode.
                // Because TypeCode is compared numerically, "210" sorts before "1100" even though
                // a string compare would put it after. A TypeCode that is not numeric makes
                // Convert.ToInt64 throw.
                ListModel.Sort((InvVolumeApp x, InvVolumeApp y) =>
                {
                    if (x.InvType > y.InvType)
                    {
                        return 1;
                    }
                    else if (x.InvType == y.InvType)
                    {
                        if (Convert.ToInt64(x.TypeCode) > Convert.ToInt64(y.TypeCode))
                        {
                            return 1;
                        }
                        else if (Convert.ToInt64(x.TypeCode) == Convert.ToInt64(y.TypeCode))
                        {
                            if (x.HeadCode > y.HeadCode)
                            {
                                return 1;
                            }
                            else if (x.HeadCode == y.HeadCode)
                            {
                                return 0;
                            }
                            else
                            {
                                return -1;
                            } 
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return -1;
                    }
                });
                showGridView(ListModel);
            }
        }

        #region 绑定grid
        /// <summary>
        /// 绑定Grid
        /// </summary>
        private void showGridView(List<InvVolumeApp> ListModel)
        {
            try
            {
                // The cast holds because this method is the only place shown that sets DataSource,
                // and it always sets a DataTable.
                if (null != gkbzDataGridView.DataSource)
                {
                    ((DataTable)gkbzDataGridView.DataSource).Clear();
                }
                if (null == ListModel || ListModel.Count <= 0)
                {
                    MessageManager.ShowMsgBox("在线查询未发现该纳税人还有可下载发票。");
                    Btn_OK.Enabled = false;
                    return;
                }
                DataTable dtNew = new DataTable();
                dtNew.Columns.Add("Isfilled", typeof(Boolean));
                dtNew.Columns.Add("InvType", typeof(String));
                dtNew.Columns.Add("TypeCode", typeof(String));
                dtNew.Columns.Add("HeadCode", typeof(String));
                dtNew.Columns.Add("Number", typeof(String));
                DataRow dtNewRow;
                foreach (InvVolumeApp model in ListModel)
                {
                    dtNewRow = dtNew.NewRow();
                    // Volumes with InvType 51 are never shown, so they can never reach reqInvList.
                    if (model.InvType == 51)
                    {
                        continue;
                    }
                    dtNewRow["Isfilled"] = true;
                    dtNewRow["InvType"] = InvoiceHelper.GetInvTypeName(model.InvType);
                    dtNewRow["TypeCode"] = model.TypeCode;
                    dtNewRow["HeadCode"] = InvoiceHelper.FormatCodeNumber(model.HeadCode);
                    dtNewRow["Number"] = Convert.ToString(model.Number);
                    dtNew.Rows.Add(dtNewRow);
                }
                this.gkbzDataGridView.DataSource = dtNew;
                Btn_OK.Enabled = true;
            }
            catch (BaseException BaseEx)
            {
                Log.Error(BaseEx.Message);
                ExceptionHandler.HandleError(BaseEx);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
        #endregion
    }
}
