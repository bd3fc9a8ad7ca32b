/*
 * Collects query conditions for downloading invoice batches over the network, sends them to the
 * server, and opens a result list when batches come back. The constructor builds the controls from
 * an XML layout, fills both combo boxes and sets the default date range. It also registers the
 * form as an application-wide message filter that swallows right-button mouse messages over the
 * number box. A click on the query button runs a fixed sequence: QueryCondition, then
 * CreateXmlDocument, then HttpsSender.SendMsg, then PaseXml. PaseXml refills the shared
 * amountInfoList, and that list is handed to WebDownloadQueryResult.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Alritec.Fwkp.Fplygl.Form.WebDownload
{
    /// <summary>
    /// 发票网络下载的查询条件输入界面
    /// </summary>
    public class WebDownloadQueryInput : DockForm,IMessageFilter
    {
        /// <summary>
        /// Container disposed in Dispose; the constructor sets it to null and nothing in the shown
        /// code adds to it, so Dispose skips it unless the designer assigns one.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Loads the child controls from the file named in XMLPath; every control field below is
        /// looked up from it by name, so it must be created first.
        /// </summary>
        protected XmlComponentLoader xmlComponentLoader1;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released when disposing is true; the base form always
            // gets the call so its own handles are freed.
            Application.RemoveMessageFilter(this);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebDownloadQueryInput));
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            this.SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(381, 231);
            this.xmlComponentLoader1.TabIndex = 4;
            this.xmlComponentLoader1.XMLPath = "Fwkp/Fwkp.Fplygl/XmlFiles/FplyglQueryInput.xml";
            // 
            // WebDownloadQueryInput
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(381, 231);
            this.Controls.Add(this.xmlComponentLoader1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebDownloadQueryInput";
            this.TabText = "WebDownloadQueryInput";
            this.Text = "陆字头网络下载查询输入";
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// These control fields stay null until InitializeControl looks them up; each name passed
        /// there must exist in the XML layout.
        /// </summary>
        private AlritecCMB comboBoxCode;//纳税人识别号
        private AlritecCMB comboSyncState;//发票种类
        private DateTimePicker dateTimePickerBegin;//开始日期选择器
        private DateTimePicker dateTimePickerEnd;//结束日期选择器
        private AlritecBTN btnQuery;//查询按钮
        private AlritecBTN btnExit;//退出按钮

        private ILog logger;//日志接口
        /// <summary>
        /// Full file name used as a prefix when saving request and response XML; for example, the
        /// request goes to "query_QueryWebStateInfo.xmlInput.xml" in the DebugXmlPath folder.
        /// </summary>
        string path;//日志路径，用于写日志
        /// <summary>
        /// Set to false in the constructor, so the two Save calls in btnQuery_Click run only if
        /// this flag is changed elsewhere.
        /// </summary>
        bool isWriteLog;//是否写日志
        /// <summary>
        /// Shared result buffer: PaseXml clears and refills it on every query, and btnQuery_Click
        /// passes the same instance to the result form.
        /// </summary>
        List<WebDownloadAmountInfo> amountInfoList;//发票数及发票段信息数据


        /// <summary>
        /// 系统初始化界面上控件状态
        /// </summary>
        private void InitializeControl()
        {
            // Must run before the lookups below, because the loader does not exist until
            // InitializeComponent creates it.
            InitializeComponent();
            comboBoxCode = this.xmlComponentLoader1.GetControlByName<AlritecCMB>("comboBoxCode");
            comboSyncState = this.xmlComponentLoader1.GetControlByName<AlritecCMB>("comboBoxSyncState");
            dateTimePickerBegin = this.xmlComponentLoader1.GetControlByName<DateTimePicker>("dateTimePickerBegin");
            dateTimePickerEnd = this.xmlComponentLoader1.GetControlByName<DateTimePicker>("dateTimePickerEnd");
            // The query and exit buttons are named "btnNext" and "btnCancel" in the layout file,
            // so those are the names used here.
            btnQuery = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnNext");
            btnExit = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btnCancel");

            //添加事件
            comboBoxCode.KeyPress += new KeyPressEventHandler(comboBoxCode_KeyPress);
            // Handlers are attached once per form instance, so each click triggers exactly one
            // query.
            btnQuery.Click += new EventHandler(btnQuery_Click);
            btnExit.Click += new EventHandler(btnExit_Click);
        }

        /// <summary>
        /// 判断鼠标是否在具体的控件上
        /// </summary>
        /// <param name="m">Window消息</param>
        /// <returns></returns>
        public bool PreFilterMessage(ref Message m)
        {
            // The area is built from the combo box's Location, which is relative to its parent,
            // and it is compared with the cursor converted to this form's client coordinates.
            Rectangle rect = new Rectangle(comboBoxCode.Location, comboBoxCode.Size);

            // Because the filter is application-wide, this check runs for every message the
            // application processes, not only for messages aimed at this form.
            if (rect.Contains(this.PointToClient(Cursor.Position)))
            {
                // Returning true removes the message before any control sees it, so right-button
                // presses, releases and double-clicks over the box never reach it, for example to
                // open a context menu.
                switch (m.Msg)
                {
                    case 0x0204:// 鼠标右键按下
                        {
                            return true;
                        }
                    case 0x0205:// 鼠标右键弹起
                        {
                            return true;
                        }
                    case 0x0206:// 鼠标右键双击 
                        {
                            return true;
                        }
                    // Any other message over the area, such as a left click or a key press, passes
                    // through unchanged.
                    default:
                        {
                            return false;
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// 陆字头网络下载的查询条件输入界面
        /// </summary>
        public WebDownloadQueryInput()
        {
            #region 初始化对象及变量
            // Fields are set before InitializeControl and the loaders run, because the catch
            // blocks in those methods write to logger.
            components = null;
            logger = LogUtil.GetLogger<WebDownloadQueryInput>();
            path = System.IO.Path.Combine(PropertyUtil.GetValue("DebugXmlPath"), "query_QueryWebStateInfo.xml");
            isWriteLog = false;
            amountInfoList = new List<WebDownloadAmountInfo>();
            #endregion
            // Registers this form with the application message loop so that PreFilterMessage sees
            // messages before they are dispatched.
            Application.AddMessageFilter(this);
            InitializeControl();
            LoadTaxCodeForCode();
            LoadDataForSyncState();
            // The number box accepts typed text as well as the fixed entries; comboBox_KeyPress
            // limits what can be typed. The invoice type box only allows picking a listed item.
            this.comboBoxCode.DropDownStyle = ComboBoxStyle.DropDown;//下拉框可编辑
            this.comboSyncState.DropDownStyle = ComboBoxStyle.DropDownList;//下拉框不能编辑

            DateTime beginTime = DateTime.Now;
            DateTime endTime = DateTime.Now;
            // The two values start as the current time and are then replaced by the out results of
            // GetCardMonthRange.
            InvoiceHelper.GetCardMonthRange(out beginTime, out endTime);//取默认查询日期范围
            dateTimePickerBegin.Value = beginTime;
            dateTimePickerEnd.Value = endTime;
        }

        /// <summary>
        /// 加载纳税人识别号下拉框中数据
        /// </summary>
        private void LoadTaxCodeForCode()
        {
            try
            {
                // Each combo box is bound to a two-column table: one column for the text shown to
                // the user and one for the value sent to the server.
                DataTable table = new DataTable();
                table.Columns.Add(FplyglConstant.stringComboBoxDisplayName);
                table.Columns.Add(FplyglConstant.stringComboBoxValue);
                DataRow row = table.NewRow();
                row[FplyglConstant.stringComboBoxDisplayName] = FplyglConstant.stringAll;
                // The "all" entry carries an empty value, so choosing it sends an empty SBBH
                // element.
                row[FplyglConstant.stringComboBoxValue] = "";
                table.Rows.Add(row);
                row = table.NewRow();
                row[FplyglConstant.stringComboBoxDisplayName] = FplyglConstant.stringYSZ;
                row[FplyglConstant.stringComboBoxValue] = FplyglConstant.stringTaxCodeType0;
                table.Rows.Add(row);
                // ValueMember and DisplayMember are set before DataSource, so binding uses the
                // right columns from the start.
                this.comboBoxCode.ValueMember = FplyglConstant.stringComboBoxValue;
                this.comboBoxCode.DisplayMember = FplyglConstant.stringComboBoxDisplayName;
                this.comboBoxCode.DataSource = table;
            }
            catch (BaseException se)
            {
                logger.Error(se.Message);
                ExceptionHandler.HandleError(se);
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
        }

        /// <summary>
        /// 加载发票种类下拉框中的数据
        /// </summary>
        private void LoadDataForSyncState()
        {
            try
            {
                DataTable table = new DataTable();
                table.Columns.Add(FplyglConstant.stringComboBoxDisplayName);
                table.Columns.Add(FplyglConstant.stringComboBoxValue);
                DataRow row = table.NewRow();
                row[FplyglConstant.stringComboBoxDisplayName] = FplyglConstant.stringAll;
                row[FplyglConstant.stringComboBoxValue] = "";
                table.Rows.Add(row);
                // After the "all" row, one row is added for each invoice kind the card's QYLX
                // flags enable; with no flags set, only "all" is offered.
                if (TaxCardInstance.QYLX.ISZYFP)
                {
                    row = table.NewRow();
                    row[FplyglConstant.stringComboBoxDisplayName] = FplyglConstant.stringzzsZYFP;
                    row[FplyglConstant.stringComboBoxValue] = FplyglConstant.stringTaxCodeType0;
                    table.Rows.Add(row);
                }
                if (TaxCardInstance.QYLX.ISPTFP)
                {
                    row = table.NewRow();
                    row[FplyglConstant.stringComboBoxDisplayName] = FplyglConstant.stringzzsPTFP;
                    row[FplyglConstant.stringComboBoxValue] = FplyglConstant.stringTaxCodeType1;
                    table.Rows.Add(row);
                }
                if (TaxCardInstance.QYLX.ISHY)
                {
                    row = table.NewRow();
                    row[FplyglConstant.stringComboBoxDisplayName] = FplyglConstant.stringxsfp;
                    row[FplyglConstant.stringComboBoxValue] = FplyglConstant.stringTaxCodeType3;
                    table.Rows.Add(row);
                }
                if (TaxCardInstance.QYLX.ISJDC)
                {
                    row = table.NewRow();
                    row[FplyglConstant.stringComboBoxDisplayName] = FplyglConstant.stringgjsFP;
                    row[FplyglConstant.stringComboBoxValue] = FplyglConstant.stringTaxCodeType5;
                    table.Rows.Add(row);
                }
                if (TaxCardInstance.QYLX.ISPTFPDZ)
                {
                    row = table.NewRow();
                    row[FplyglConstant.stringComboBoxDisplayName] = FplyglConstant.stringdzFP;
                    row[FplyglConstant.stringComboBoxValue] = FplyglConstant.stringTaxCodeType6;
                    table.Rows.Add(row);
                }
                if (TaxCardInstance.QYLX.ISPTFPJSP)
                {
                    row = table.NewRow();
                    row[FplyglConstant.stringComboBoxDisplayName] = FplyglConstant.stringjdcFP0;
                    row[FplyglConstant.stringComboBoxValue] = FplyglConstant.stringTaxCodeType7;
                    table.Rows.Add(row);
                }
                this.comboSyncState.ValueMember = FplyglConstant.stringComboBoxValue;
                this.comboSyncState.DisplayMember = FplyglConstant.stringComboBoxDisplayName;
                this.comboSyncState.DataSource = table;
            }
            catch (BaseException se)
            {
                logger.Error(se.Message);
                ExceptionHandler.HandleError(se);
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
        }

        /// <summary>
        /// 纳税人识别号下拉框中数据输入限制(限制为数字类型)
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">按键事件参数</param>
        private void comboBoxCode_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // A key whose string equals FplyglConstant.stringNull always passes, before the
                // length and digit checks can block it.
                if (e.KeyChar.ToString().Equals(FplyglConstant.stringNull))
                {
                    e.Handled = false;
                    return;
                }
                //文本达到5位且无选择字符时
                if (this.comboBoxCode.Text.Length >= 5 && this.comboBoxCode.SelectedText.Length <= 0)
                {
                    e.Handled = true;
                    return;
                }
                // Any non-digit key is dropped, so typed text holds only digits; text that arrives
                // another way is still checked by QueryCondition.
                if (!Char.IsDigit(e.KeyChar))
                {
                    e.Handled = true;
                    return;
                }
            }
            catch (BaseException se)
            {
                logger.Error(se.Message);
                ExceptionHandler.HandleError(se);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">事件</param>
        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();       
        }

        /// <summary>
        /// 发送查询消息
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">事件</param>
        private void btnQuery_Click(object sender, EventArgs e)
        {
            // Rejects a start later than the end; equal dates are allowed.
            if (dateTimePickerBegin.Value > dateTimePickerEnd.Value)
            {
                MessageManager.ShowMsgBox("INP-431102");
                return;
            }
            if (!QueryCondition())//判断查询条件输入是否合法
            {
                return;
            }
            // The form closes before the request is built and sent, so every later message box,
            // and the result dialog, appears without this form.
            this.Close();//关闭界面
            XmlDocument xmlDocument = CreateXmlDocument();
            if (xmlDocument == null)
            {
                return;
            }
            if (isWriteLog)//用于创建自动测试的测试数据
            {
                // The saved file name is path followed by "Input.xml"; the response below uses
                // "Result.xml".
                xmlDocument.Save(path+"Input.xml");
            }
            int iRet = 0;
            string strResuktMsg = string.Empty;
            // A non-zero return means the send failed, and strResuktMsg then holds the text shown
            // to the user; on success it holds the response XML.
            iRet = HttpsSender.SendMsg(MsgCmd.SEARCH_INV_WEB_DOWNLOAD, xmlDocument.InnerXml, ref strResuktMsg);//将消息发送至HttpsServer

            if (iRet != 0)//发送消息未成功
            {
                MessageManager.ShowMsgBox(strResuktMsg);
                return;
            }
            XmlDocument newXmlDocument = new XmlDocument();//返回消息
            // The response is parsed as XML without a try block here, so text that is not XML
            // throws out of this handler.
            newXmlDocument.LoadXml(strResuktMsg);

            if (isWriteLog)//用于创建自动测试的测试数据
            {
                newXmlDocument.Save(path+"Result.xml");
            }

            string resultDescribe = string.Empty;
            // PaseXml returns false for a non-"0000" CODE or for an exception; in both cases
            // resultDescribe carries the message to show.
            if (!PaseXml(newXmlDocument, out resultDescribe))
            {
                MessageManager.ShowMsgBox(resultDescribe);
                return;
            }
            // A successful reply that has no FPCXTJ entries gives an empty list, which is reported
            // with its own message instead of opening an empty result form.
            if (0 == amountInfoList.Count)
            {
                MessageManager.ShowMsgBox("INP-431103");
                return;
            }
            // The result form is shown modally with the shared list; the next query clears and
            // refills that same list.
            WebDownloadQueryResult resultForm = new WebDownloadQueryResult(amountInfoList);
            resultForm.ShowDialog();
        }
        /// <summary>
        /// 判断输入查询条件是否合法（输入合法返回true，不合法返回false）
        /// </summary>
        /// <returns>合法返回true，不合法返回false</returns>
        private bool QueryCondition()
        {
            // The text is checked rather than SelectedValue, because the box is editable and may
            // hold a typed number instead of a listed entry.
            string taxCode = this.comboBoxCode.Text;
            // The two fixed entries are accepted as they are; CreateXmlDocument then sends their
            // bound values instead of their display text.
            if ((taxCode.Equals(FplyglConstant.stringAll)) || (taxCode.Equals(FplyglConstant.stringYSZ)))//选择了下拉框中的固定选项
            {
                return true;
            }
            else if (taxCode.Equals(string.Empty))
            {
                MessageManager.ShowMsgBox("INP-431104");
                return false;
            }
            else
            {
                // Every character must be '0' to '9', which guarantees that the parse below
                // sees only digits.
                for (int i = 0; i < taxCode.Length; i++)
                {
                    if ((taxCode[i] < '0') || (taxCode[i] > '9'))
                    {
                        MessageManager.ShowMsgBox("INP-431113");
                        return false;
                    }
                }

                // Leading zeros are accepted here; for example, "00123" gives 123 and passes,
                // while "30000" fails the range check.
                int qcrs;
                if (!int.TryParse(this.comboBoxCode.Text, out qcrs))
                {
                    qcrs = -1;
                }
                if ((qcrs < 0) || (qcrs > 29999))
                {
                    this.comboBoxCode.Focus();
                    // Focus returns to the number box before the range message is shown, so the
                    // user can correct the value right away.
                    MessageManager.ShowMsgBox("PUB-000020", "RANGE", "INP-431101" + FplyglConstant.stringQcrs);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 生成发送消息
        /// </summary>
        /// <returns>发送消息</returns>
        private XmlDocument CreateXmlDocument()
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument(); //创建一个XmlDocument
                XmlDeclaration declaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
                // Whitespace is not preserved while the tree is built and is switched back on
                // before returning, which affects how InnerXml and Save serialize the document.
                xmlDocument.PreserveWhitespace = false;
                xmlDocument.AppendChild(declaration); //加入一个声明节点,标识此XML文档的版本和编码方式
                XmlElement xmlNodePackage = xmlDocument.CreateElement("REQUEST"); //创建XML文档根节点
                xmlDocument.AppendChild(xmlNodePackage);
                XmlElement xmlNodePackageHead = xmlDocument.CreateElement("REQUEST_COMMON_FPCX");
                xmlNodePackage.AppendChild(xmlNodePackageHead);//根节点下添加公共请求节点

                // The four child elements under REQUEST_COMMON_FPCX are filled from
                // TaxCardInstance, not from the form, so they identify this card and device in
                // every request.
                XmlElement xmlNodeTaxCode = xmlDocument.CreateElement("FPQQLSH");//税号
                xmlNodeTaxCode.InnerText = TaxCardInstance.TaxCode;
                xmlNodePackageHead.AppendChild(xmlNodeTaxCode);

                XmlElement xmlNodeDeviceType = xmlDocument.CreateElement("DSPTBM");//机器号
                xmlNodeDeviceType.InnerText = TaxCardInstance.Machine.ToString();
                xmlNodePackageHead.AppendChild(xmlNodeDeviceType);

                XmlElement xmlNodeControlNum = xmlDocument.CreateElement("NSRSBH");//发票管控号
                xmlNodeControlNum.InnerText = TaxCardInstance.GetInvControlNum();
                xmlNodePackageHead.AppendChild(xmlNodeControlNum);

                XmlElement xmlNodeDriverVersion = xmlDocument.CreateElement("BBH");//驱动程序版本号
                xmlNodeDriverVersion.InnerText = TaxCardInstance.StateInfo.DriverVersion;
                xmlNodePackageHead.AppendChild(xmlNodeDriverVersion);

                XmlElement xmlNodeInvInfos = xmlDocument.CreateElement("FPCXTJ");//发票查询条件
                xmlNodePackageHead.AppendChild(xmlNodeInvInfos);

                XmlElement xmlNodeInvInfo = xmlDocument.CreateElement("SBBH");//设备编号
                // For a listed entry the bound value goes into SBBH: an empty string for "all" and
                // stringTaxCodeType0 for the other fixed entry. For a typed number, the digits go
                // in exactly as entered, leading zeros included.
                if (comboBoxCode.Text.Equals(FplyglConstant.stringYSZ) || comboBoxCode.Text.Equals(FplyglConstant.stringAll))
                {
                    xmlNodeInvInfo.InnerText = comboBoxCode.SelectedValue.ToString();
                }
                else
                {
                    xmlNodeInvInfo.InnerText = comboBoxCode.Text;
                }
                xmlNodeInvInfos.AppendChild(xmlNodeInvInfo);

                XmlElement xmlNodeInvType = xmlDocument.CreateElement("FPZL");//发票种类
                // The box is a DropDownList bound to a table that always has an "all" row, so
                // SelectedValue is set whenever data was loaded.
                xmlNodeInvType.InnerText = comboSyncState.SelectedValue.ToString();
                xmlNodeInvInfos.AppendChild(xmlNodeInvType);

                XmlElement xmlNodeDateType = xmlDocument.CreateElement("KPRQQSRQ");//开票日期起始日期
                // Both dates use the FplyglConstant.stringDatb format.
                xmlNodeDateType.InnerText = dateTimePickerBegin.Value.ToString(FplyglConstant.stringDatb);
                xmlNodeInvInfos.AppendChild(xmlNodeDateType);

                XmlElement xmlNodeDateType1 = xmlDocument.CreateElement("KPRQJZRQ");//开票日期截至日期
                xmlNodeDateType1.InnerText = dateTimePickerEnd.Value.ToString(FplyglConstant.stringDatb);
                xmlNodeInvInfos.AppendChild(xmlNodeDateType1);
                xmlDocument.PreserveWhitespace = true;
                return xmlDocument;
            }
            catch (BaseException be)
            {
                logger.Error(be.Message);
                ExceptionHandler.HandleError(be);
                // On any exception the error is logged and shown, and null is returned to the
                // caller.
                return null;
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                ExceptionHandler.HandleError(e);
                return null;
            }
        }

        /// <summary>
        /// 解析返回的查询信息
        /// </summary>
        /// <param name="xmlDocument">返回的xmlDocument</param>
        /// <param name="resultMsg">结果信息</param>
        /// <returns>合法返回true，不合法返回false</returns>
        private bool PaseXml(XmlDocument xmlDocument, out string resultMsg)
        {
            try
            {
                // The list is cleared first, so a failed or empty reply never leaves batches from
                // an earlier query in it.
                amountInfoList.Clear();//清空之前添加的发票数及发票段信息
                XmlNode xmlNodeResultCmd = xmlDocument.SelectSingleNode("RESULT/CODE");
                XmlNode xmlNodeResultDesc = xmlDocument.SelectSingleNode("RESULT/DESCRIPTION");
                // Any CODE other than "0000" is treated as a server-side failure, and DESCRIPTION
                // becomes the message. If either node is missing, the null access is caught below
                // and the exception text is returned instead.
                if (!xmlNodeResultCmd.InnerText.Equals("0000"))//调用服务器支持，结果失败
                {
                    resultMsg = xmlNodeResultDesc.InnerText;
                    return false;
                }
                XmlNode xmlNodeInvInfos = xmlDocument.SelectSingleNode("RESULT/FPCXTJS");
                XmlNodeList xmlInvInfoList = xmlNodeInvInfos.SelectNodes("FPCXTJ");
                // Each FPCXTJ element becomes one WebDownloadAmountInfo. Child elements not
                // matched below are ignored, and missing ones leave that field at its default.
                if (xmlInvInfoList != null && xmlInvInfoList.Count > 0)
                {
                    foreach (XmlNode xmlNodeInvInfo in xmlInvInfoList)
                    {
                        WebDownloadAmountInfo tempAmountInfo = new WebDownloadAmountInfo();
                        XmlNodeList xmlNodeInvInfoList = xmlNodeInvInfo.ChildNodes;
                        foreach (XmlNode tempXmlNodeInfo in xmlNodeInvInfoList)
                        {
                            if (tempXmlNodeInfo.Name.Equals("SBBH"))
                            {
                                tempAmountInfo.machineNum = tempXmlNodeInfo.InnerText;
                            }
                            else if (tempXmlNodeInfo.Name.Equals("FPZL"))
                            {
                                // FPZL must be a number from 0 to 255, because Convert.ToByte
                                // throws otherwise; that exception ends parsing through the
                                // general catch.
                                tempAmountInfo.typeName = InvoiceHelper.GetInvTypeName(Convert.ToByte(tempXmlNodeInfo.InnerText));
                            }
                            else if (tempXmlNodeInfo.Name.Equals("FPDM"))
                            {
                                tempAmountInfo.typeCode = tempXmlNodeInfo.InnerText;
                            }
                            else if (tempXmlNodeInfo.Name.Equals("QSHM"))
                            {
                                // Invoice numbers are left-padded with zeros to eight characters;
                                // for example, "123" becomes "00000123". Longer values are kept as
                                // they are.
                                tempAmountInfo.startNum = tempXmlNodeInfo.InnerText.PadLeft(8, '0');
                            }
                            else if (tempXmlNodeInfo.Name.Equals("ZZHM"))
                            {
                                tempAmountInfo.endNum = tempXmlNodeInfo.InnerText.PadLeft(8, '0');
                            }
                            else if (tempXmlNodeInfo.Name.Equals("FPFS"))
                            {
                                tempAmountInfo.count = tempXmlNodeInfo.InnerText;
                            }
                            else if (tempXmlNodeInfo.Name.Equals("KPRQ"))
                            {
                                string strBuyDate = tempXmlNodeInfo.InnerText;
                                // KPRQ is expected to begin with at least eight characters; the
                                // first four, the next two and the next two are joined with
                                // hyphens. A shorter value makes Substring throw, and the whole
                                // parse fails.
                                tempAmountInfo.buyDate = strBuyDate.Substring(0, 4) + "-" + strBuyDate.Substring(4, 2) + "-" + strBuyDate.Substring(6, 2);
                            }
                        }
                        // An entry is added even if none of its children matched, so the result
                        // form can receive rows with empty fields.
                        amountInfoList.Add(tempAmountInfo);
                    }
                }
                // An empty message together with true tells the caller to check the list count
                // next.
                resultMsg = string.Empty;
                return true;
            }
            catch (BaseException be)
            {
                // Both catch blocks log the error, show it, and pass its message back, so
                // btnQuery_Click shows it a second time through ShowMsgBox.
                logger.Error(be.Message);
                ExceptionHandler.HandleError(be);
                resultMsg = be.Message;
                return false;
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                ExceptionHandler.HandleError(e);
                resultMsg = e.Message;
                return false;
            }
        }
    }
}
