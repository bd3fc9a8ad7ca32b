/*
 * Fetches pending invoice-stock notices from the tax server and lets the user tick volumes to
 * download. The query button builds a request from the two optional dates, sends it, filters the
 * reply with GetInvVolumeApp, sorts it and binds it to the grid through RefreshInvVolumeApp. The
 * filter needs availableType, filled once in the constructor from the tax card's enterprise flags,
 * and the card's unlock records, read on every query. The OK button turns the ticked grid rows
 * back into reqInvList, asks for confirmation and closes with DialogResult.OK, so a caller reads
 * reqInvList only after that result.
 */
using Alritec.FTaxBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;
using System.Windows.Forms;
using System.Xml;
using log4net;

namespace Alritec.Fwkp.Fplygl.Form.WebExtension
{
/// <summary>
/// Dialog form whose controls come from an XML layout and are fetched by name after loading.
/// </summary>
public class WebExtensionDownload : DockForm
    {
        /// <summary>
        /// Only disposed here if something assigns it; the shown code leaves it null.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Fills the form and builds every control from the XML file set in InitializeComponent.
        /// </summary>
        protected XmlComponentLoader xmlComponentLoader1;

        private DateTimePicker xfkEndTimePicker;
        private DateTimePicker xfkStartTimePicker;
        private AlritecCHK xfkTimeChk;
        private AlritecCHK kprqChk;
        private AlritecBTN extensionDownLoadBtn;
        private AlritecBTN okBtn;
        private CustomStyleDataGrid gridFPGJ;

        /// <summary>
        /// 已请求发票列表
        /// </summary>
        public List<InvVolumeApp> reqInvList = new List<InvVolumeApp>();

        /// <summary>
        /// 企业具备领取发票种类
        /// </summary>
        public List<int> availableType = new List<int>();

        /// <summary>
        /// Folder from the InvVolumeRequestCoachPath property joined with a fixed list file name;
        /// used only when the raw server reply is saved.
        /// </summary>
        string strXmlPath = Path.Combine(PropertyUtil.GetValue("InvVolumeRequestCoachPath"), "发票请求通知信息列表.xml");
        private bool isInvListSaveToXml = false;

        /// <summary>
        /// Receives the message of any exception caught while binding the grid.
        /// </summary>
        private ILog log = LogUtil.GetLogger<WebExtensionDownload>();

        /// <summary>
        /// Order matters: the loader must exist before init looks up controls, and availableType
        /// must be filled before the first query filters by it.
        /// </summary>
        public WebExtensionDownload()
        {
            InitializeComponent();

            init();
            setAvaliableType();

            DateTime startTime = DateTime.Now;
            DateTime endTime = DateTime.Now;
            // Both out values replace the DateTime.Now placeholders, so the pickers open on the
            // card's month range.
            InvoiceHelper.GetCardMonthRange(out startTime, out endTime);
            xfkStartTimePicker.Value = startTime;
            xfkEndTimePicker.Value = endTime;

            // Stays disabled until a query binds at least one row, so OK cannot run on an empty
            // grid.
            okBtn.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the container only when called from Dispose() and not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only adds the XML loader; the controls it creates are wired up later in init.
        /// </summary>
        private void InitializeComponent()
        {
            xmlComponentLoader1 = new XmlComponentLoader();
            
            this.SuspendLayout();
            // 
            // customStyloader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "customStyloader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(640, 330);
            this.xmlComponentLoader1.TabIndex = 3;
            this.xmlComponentLoader1.XMLPath = @"dll\Fplygl\WebExtensionDownload.xml";
            // 
            // WebExtensionDownload
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 330);
            this.Controls.Add(xmlComponentLoader1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Name = "WebExtensionDownload";
            this.TabText = "WebExtensionDownload";
            this.Text = "下载发票";
            this.ResumeLayout(false);
        }

        #region 画面初始化
        /// <summary>
        /// 默认画面初始化
        /// </summary>
        /// <returns>无返回</returns>
        private void init()
        {
            // Names must match the XML layout exactly. Each checkbox is paired with one picker:
            // xfkTimeChk enables and supplies the first date, kprqChk the second.
            xfkStartTimePicker = xmlComponentLoader1.GetControlByName<DateTimePicker>("XFKStartTimePicker");
            xfkEndTimePicker = xmlComponentLoader1.GetControlByName<DateTimePicker>("XFKEndTimePicker");
            xfkTimeChk = xmlComponentLoader1.GetControlByName<AlritecCHK>("XFKTimeChk");
            kprqChk = xmlComponentLoader1.GetControlByName<AlritecCHK>("KPRQChk");
            extensionDownLoadBtn = xmlComponentLoader1.GetControlByName<AlritecBTN>("ExtensionDownLoadBtn");
            okBtn = xmlComponentLoader1.GetControlByName<AlritecBTN>("OKBtn");
            gridFPGJ = xmlComponentLoader1.GetControlByName<CustomStyleDataGrid>("DataGridFPGL");

            // 注册事件
            this.xfkTimeChk.CheckedChanged += new EventHandler(this.XFKTimeChk_CheckedChanged);
            // Each checkbox enables only its own picker; the dates are read again when the query
            // runs.
            this.kprqChk.CheckedChanged += new EventHandler(this.KPRQChk_CheckedChanged);
            this.extensionDownLoadBtn.Click += new EventHandler(this.ExtensionDownLoadBtn_Click);
            this.okBtn.Click += new EventHandler(this.OKBtn_Click);

            // 单据列表
            gridFPGJ.AllowUserToDeleteRows = false;
            gridFPGJ.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            gridFPGJ.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;

            // These names must match the DataTable columns built in RefreshInvVolumeApp so the
            // binding lands on these styled columns; chk stays editable for ticking.
            gridFPGJ.Columns["Bsort"].ReadOnly = true;
            gridFPGJ.Columns["TypeCode"].ReadOnly = true;
            gridFPGJ.Columns["InvHeadCode"].ReadOnly = true;
            gridFPGJ.Columns["InvNum"].ReadOnly = true;
            // Fill weights are relative: they sum to 90, so chk gets 10/90 of the width and Bsort
            // 25/90.
            gridFPGJ.Columns["chk"].FillWeight = 10F;
            gridFPGJ.Columns["Bsort"].FillWeight = 25F;
            gridFPGJ.Columns["TypeCode"].FillWeight = 20F;
            gridFPGJ.Columns["InvHeadCode"].FillWeight = 20F;
            gridFPGJ.Columns["InvNum"].FillWeight = 15F;
        }
        #endregion

        /// <summary>
        /// 获取发票请求通知
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private List<InvVolumeApp> GetInvVolumeApp(XmlDocument doc)
        {
            // Reads the status code and the optional message from the reply body.
            XmlNode codeNode = doc.SelectSingleNode("Service/Body/Code");
            XmlNode returnmsg = doc.SelectSingleNode("Service/Body/ReturnMsg");

            List<InvVolumeApp> aliveList = new List<InvVolumeApp>();
            // Only "0000" leads to parsing the list; any other code is shown with the server
            // message and yields an empty list.
            if (codeNode.InnerText.Equals("0000"))
            {
                InvVolumeApp oldInvSpecialRedVolumeApp = null;
                InvVolumeApp oldInvCommonRedVolumeApp = null;

                // Unlock record read with argument 0; a non-zero RetCode aborts the whole parse
                // with an empty list.
                UnlockInvoice oldInvSpecialRed = TaxCardInstance.NInvGetUnlockInvoice(0);

                if (0 != TaxCardInstance.RetCode)
                {
                    MessageManager.ShowMsgBox(TaxCardInstance.ErrCode);
                    return aliveList;
                }

                // An all-zero buffer means no pending record, so the reference stays null and
                // nothing is filtered against it.
                if (!InvoiceHelper.IsZeroBuffer(oldInvSpecialRed.Buffer))
                {
                    oldInvSpecialRedVolumeApp = new InvVolumeApp();
                    oldInvSpecialRedVolumeApp.InvType = Convert.ToByte(oldInvSpecialRed.Kind);
                    oldInvSpecialRedVolumeApp.TypeCode = oldInvSpecialRed.TypeCode;
                    oldInvSpecialRedVolumeApp.HeadCode = Convert.ToUInt32(oldInvSpecialRed.Number);
                    oldInvSpecialRedVolumeApp.Number = Convert.ToUInt16(oldInvSpecialRed.Count);
                }

                // Same read with argument 11, giving the second reference used for the lockable
                // kinds.
                UnlockInvoice oldInvCommonRed = TaxCardInstance.NInvGetUnlockInvoice(11);

                if (0 != TaxCardInstance.RetCode)
                {
                    MessageManager.ShowMsgBox(TaxCardInstance.ErrCode);
                    return aliveList;
                }

                if (!InvoiceHelper.IsZeroBuffer(oldInvCommonRed.Buffer))
                {
                    oldInvCommonRedVolumeApp = new InvVolumeApp();
                    oldInvCommonRedVolumeApp.InvType = Convert.ToByte(oldInvCommonRed.Kind);
                    oldInvCommonRedVolumeApp.TypeCode = oldInvCommonRed.TypeCode;
                    oldInvCommonRedVolumeApp.HeadCode = Convert.ToUInt32(oldInvCommonRed.Number);
                    oldInvCommonRedVolumeApp.Number = Convert.ToUInt16(oldInvCommonRed.Count);
                }

                // Only direct children named ListItem count; each becomes one candidate volume.
                XmlNode operaterList = doc.SelectSingleNode("Service/Body/Tax_Card/FrmUserRequestFpDataList");
                XmlNodeList items = operaterList.ChildNodes;
                foreach (XmlNode item in items)
                {
                    XmlElement el = (XmlElement)item;
                    if (el.Name.Equals("ListItem"))
                    {
                        // True means the item's kind is not in availableType and the item is
                        // dropped.
                        bool invAvailableFlag = false;
                        InvVolumeApp invVolumeApp = new InvVolumeApp();
                        XmlNodeList invItems = el.ChildNodes;
                        foreach (XmlNode con in invItems)
                        {
                            if (con.Name.Equals("Bsort"))
                            {
                                // A kind missing from availableType stops reading this item's
                                // children at once; fields already read are thrown away with it.
                                int invBSort = Convert.ToByte(con.InnerText);
                                if (-1 == availableType.IndexOf(invBSort))
                                {
                                    invAvailableFlag = true;
                                    break;
                                }
                                // Kind is stored only after it passes the availableType check.
                                invVolumeApp.InvType = Convert.ToByte(con.InnerText);
                            }
                            else if (con.Name.Equals("TypeCode"))
                            {
                                invVolumeApp.TypeCode = con.InnerText;
                            }
                            else if (con.Name.Equals("HeadNum"))
                            {
                                invVolumeApp.HeadCode = Convert.ToUInt32(con.InnerText);
                            }
                            else if (con.Name.Equals("Number"))
                            {
                                invVolumeApp.Number = Convert.ToUInt16(con.InnerText);
                            }
                            else if (con.Name.Equals("Sqrq"))
                            {
                                // Expects at least 12 digits laid out yyyyMMddHHmm; seconds are
                                // always 0. Shorter text throws from Substring.
                                string sqrq = con.InnerText;
                                int year = Convert.ToInt32(sqrq.Substring(0, 4));
                                int month = Convert.ToInt32(sqrq.Substring(4, 2));
                                int day = Convert.ToInt32(sqrq.Substring(6, 2));
                                int hour = Convert.ToInt32(sqrq.Substring(8, 2));
                                int minute = Convert.ToInt32(sqrq.Substring(10, 2));
                                int second = Convert.ToInt32("00");

                                DateTime oDate = new DateTime(year, month, day, hour, minute, second);
                                invVolumeApp.BuyDate = oDate;
                            }
                        }

                        // Dropped items skip both tests below.
                        if (!invAvailableFlag)
                        {
                            // Normal kinds are kept unless they repeat the first unlock record; an
                            // item that fails this test is still tried against the lockable test.
                            if (InvoiceHelper.IsNormalInvType(invVolumeApp.InvType) &&
                                (((null == oldInvSpecialRedVolumeApp) ||
                                !DownloadCommon.CheckRepeat(oldInvSpecialRedVolumeApp, invVolumeApp))))
                            {
                                // Kinds that are neither normal nor lockable reach neither Add and
                                // are left out.
                                aliveList.Add(invVolumeApp);
                            }
                            else if (InvoiceHelper.IsLockableInvType(invVolumeApp.InvType) &&
                                     (((null == oldInvCommonRedVolumeApp) ||
                                     !DownloadCommon.CheckRepeat(oldInvCommonRedVolumeApp, invVolumeApp))))
                            {
                                aliveList.Add(invVolumeApp);
                            }
                        }
                    }
                }

                return aliveList;
            }
            else
            {
                // Shows the status code, a fixed hint and the server message, or nothing after the
                // hint if no ReturnMsg node exists.
                MessageManager.ShowMsgBox(codeNode.InnerText + "，请联系发票库存管理员……" + (returnmsg != null ? returnmsg.InnerText : string.Empty));
                return aliveList;
            }
        }

        /// <summary>
        /// 校验table数据
        /// </summary>
        /// <returns></returns>
        private bool InvReqNoDataIsNull()
        {
            // Rebuilt from scratch on each press so earlier picks never linger.
            reqInvList.Clear();
            foreach (DataGridViewRow dataRow in gridFPGJ.Rows)
            {
                // Rows are created with chk false, so the cast always finds a bool.
                if ((bool)dataRow.Cells["chk"].Value)
                {
                    InvVolumeApp invVolumeApp = new InvVolumeApp();
                    // The grid shows the kind's display name, so it is parsed back into the kind
                    // code here.
                    invVolumeApp.InvType = InvoiceHelper.ParseInvTypeCode(dataRow.Cells["Bsort"].Value.ToString());
                    invVolumeApp.TypeCode = dataRow.Cells["TypeCode"].Value.ToString();
                    // Depends on FormatCodeNumber producing digits that Convert.ToUInt32 can read
                    // again.
                    invVolumeApp.HeadCode = Convert.ToUInt32(dataRow.Cells["InvHeadCode"].Value.ToString());
                    invVolumeApp.Number = Convert.ToUInt16(dataRow.Cells["InvNum"].Value.ToString());

                    reqInvList.Add(invVolumeApp);
                }
            }
            // True only if at least one row is ticked; otherwise the user is told to choose and OK
            // does nothing.
            if (reqInvList.Count > 0)
            {
                return true;
            }
            MessageManager.ShowMsgBox("请选择需要下载的发票。");
            return false;
        }

        #region 事件
        /// <summary>
        /// 开票日期复选框监事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KPRQChk_CheckedChanged(object sender, EventArgs e)
        {
            // Enables only the picker paired with kprqChk.
            xfkEndTimePicker.Enabled = kprqChk.Checked;
        }

        /// <summary>
        /// 消费日期复选框监事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void XFKTimeChk_CheckedChanged(object sender, EventArgs e)
        {
            // Enables only the picker paired with xfkTimeChk.
            xfkStartTimePicker.Enabled = xfkTimeChk.Checked;
        }

        /// <summary>
        /// 开票日期画面选择窗口(确认)按钮单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKBtn_Click(object sender, EventArgs e)
        {
            // reqInvList is filled as a side effect before the confirmation dialog shows it.
            if (InvReqNoDataIsNull())
            {
                InvInfoMsg oInvInfoMsg = new InvInfoMsg(GeneralStructure.OperationType.webExtensionDownloadConfirm);
                oInvInfoMsg.InsertInvVolume(reqInvList);
                DialogResult oDialogResult = oInvInfoMsg.ShowDialog();
                // Any answer other than Yes keeps this dialog open with the ticks intact.
                if (DialogResult.Yes == oDialogResult)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }

        /// <summary>
        /// 发票请求通知查询按钮单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExtensionDownLoadBtn_Click(object sender, EventArgs e)
        {
            // Drops picks from an earlier query since the grid is about to change.
            reqInvList.Clear();
            // Order is checked only when both dates are used; with one date there is nothing to
            // compare.
            if (xfkTimeChk.Checked && kprqChk.Checked)
            {
                if (xfkStartTimePicker.Value > xfkEndTimePicker.Value)
                {
                    MessageManager.ShowMsgBox(FplyglStringResource.DateTimeErrorText);
                    return;
                }
            }

            string xe1 = string.Empty;
            string xe2 = string.Empty;
            // An unticked date is sent as an empty string, so the request has no bound on that
            // side.
            if (xfkTimeChk.Checked)
            {
                xe1 = xfkStartTimePicker.Value.ToString("yyyyMMdd");
            }
            else
            {
                xe1 = string.Empty;
            }
            if (kprqChk.Checked)
            {
                xe2 = xfkEndTimePicker.Value.ToString("yyyyMMdd");
            }
            else
            {
                xe2 = string.Empty;
            }
            string retMessage = string.Empty;
            // A non-zero result means the send failed and retMessage holds the error text instead
            // of XML.
            int result = HttpsSender.SendMsg(@"Services/ServiceDispatch", AllocateCommon.RequestListInput(xe1, xe2), ref retMessage);
            if (0 != result)
            {
                MessageManager.ShowMsgBox(retMessage);
            }
            else
            {
                // LoadXml throws on text that is not XML; nothing here catches it.
                XmlDocument soap = new XmlDocument();
                soap.LoadXml(retMessage);
                if (isInvListSaveToXml)
                {
                    soap.Save(strXmlPath + "\\" + "FpqqCustom.xml");
                }
                // The filtered list may be empty; RefreshInvVolumeApp reports that case.
                List<InvVolumeApp> tmpAliveList = GetInvVolumeApp(soap);
                // Sorts by kind, then type code, then head code, all ascending.
                tmpAliveList.Sort(delegate(InvVolumeApp x, InvVolumeApp y)
                {
                    if (x.InvType > y.InvType)
                    {
                        return 1;
                    }
                    else if (x.InvType == y.InvType)
                    {
                        // Type codes compare as numbers: "9" sorts before "10", though an ordinal
                        // string compare would put "10" first. Non-numeric codes throw from
                        // Convert.ToInt64.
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
                            return -1;
                        }
                        return -1;
                    }
                    return -1;
                });
                // Binds the sorted list and sets the OK button state.
                RefreshInvVolumeApp(tmpAliveList);
            }
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 请求列表数据绑定
        /// </summary>
        /// <param name="ListModel">发票请求数据</param>
        void RefreshInvVolumeApp(List<InvVolumeApp> ListModel)
        {
            try
            {

                // Clears rows of the table bound by an earlier query so a failed or empty query
                // leaves no stale rows.
                if (null != gridFPGJ.DataSource)
                {
                    ((DataTable)gridFPGJ.DataSource).Clear();
                }
                // No rows to show: report it and keep OK disabled.
                if (ListModel == null || ListModel.Count <= 0)
                {

                    MessageManager.ShowMsgBox(FplyglStringResource.InfoMsg, new string[] { FplyglStringResource.ValiFailureMsg });
                    okBtn.Enabled = false;
                    return;
                }
                // Column names match those styled in init; every value is text except chk.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("chk", typeof(bool));
                dataTable.Columns.Add("Bsort", typeof(string));
                dataTable.Columns.Add("TypeCode", typeof(string));
                dataTable.Columns.Add("InvHeadCode", typeof(string));
                dataTable.Columns.Add("InvNum", typeof(string));
                foreach (InvVolumeApp item in ListModel)
                {
                    DataRow dataRow = dataTable.NewRow();
                    // Every row starts unticked, so the user must choose volumes explicitly.
                    dataRow["chk"] = false;
                    dataRow["Bsort"] = InvoiceHelper.GetInvTypeName(item.InvType);
                    dataRow["TypeCode"] = item.TypeCode;
                    // InvReqNoDataIsNull parses this formatted text back into a number.
                    dataRow["InvHeadCode"] = InvoiceHelper.FormatCodeNumber(item.HeadCode);
                    dataRow["InvNum"] = Convert.ToString(item.Number);
                    dataTable.Rows.Add(dataRow);
                }
                // Binding a new table replaces the previous one instead of adding to it.
                gridFPGJ.DataSource = dataTable;
                okBtn.Enabled = true;
            }
            catch (BaseException ex)
            {
                // Both branches log and then hand the exception to the shared handler, so a
                // binding error never leaves this method.
                this.log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                this.log.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
        #endregion

        #region 企业参数初始化
        /// <summary>
        /// 发票类型
        /// </summary>
        private void setAvaliableType()
        {
            // Each enterprise flag adds one kind code; only these codes pass the Bsort check in
            // GetInvVolumeApp. If no flag is set, every notice is dropped.
            if (this.TaxCardInstance.QYLX.ISZYFP)
            {
                availableType.Add(0);
            }
            if (this.TaxCardInstance.QYLX.ISPTFP)
            {
                availableType.Add(2);
            }
            if (this.TaxCardInstance.QYLX.ISJDC)
            {
                availableType.Add(12);
            }
            if (this.TaxCardInstance.QYLX.ISPTFPJSP)
            {
                availableType.Add(41);
            }
        }
        #endregion

    }
}
