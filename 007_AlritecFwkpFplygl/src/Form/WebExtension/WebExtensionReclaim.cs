/*
 * Lets the user query the tax service for blank invoice volumes that can be returned, tick some of
 * them and confirm their return. The constructor loads the layout from XML, binds the filter combo
 * boxes and sets the default date range. The query button runs GetQueryParams, sends the request,
 * and passes the reply through AnalyzeData, the sort and showRurnList into the grid. The reclaim
 * button collects ticked rows with GetReclaimList into reqInvList and opens a confirmation dialog.
 * A message filter added in the constructor and removed on closing blocks right-clicks over the
 * list area.
 */
using Alritec.FTaxBase;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using InvoiceVolume.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Alritec.Fwkp.Fplygl.Form.WebExtension
{
    public class WebExtensionReclaim : DockForm, IMessageFilter
    {
        #region 变量
        /// <summary>
        /// Volumes the user ticked; rebuilt from the grid by GetReclaimList, passed to the
        /// confirmation dialog, and left filled when the form closes with OK.
        /// </summary>
        public List<InvVolumeApp> reqInvList;
        /// <summary>
        /// Type codes the tax card allows, filled by InitAvailableType with the same checks and
        /// codes that InitInvVolType uses for the type combo box.
        /// </summary>
        public List<int> availableType;
        /// <summary>
        /// Request values in a fixed order: begin date, end date, invoice type id, initiator id,
        /// machine number; GetQueryParams rebuilds it on every query.
        /// </summary>
        public List<string> queryParams;
        /// <summary>
        /// Base path for debug copies of the request and the response; ".request.xml" or
        /// ".response.xml" is appended to it.
        /// </summary>
        private string sPath;
        /// <summary>
        /// When true, btn_Query_Click_1 saves the outgoing and incoming XML under sPath; the
        /// constructor sets it to false.
        /// </summary>
        private bool bDebug;
        private ILog logger;
        private System.ComponentModel.IContainer components;
        protected XmlComponentLoader xmlComponentLoader1;
        #endregion

        #region 初始化
        /// <summary>
        /// Order matters here: the controls exist only after InitOtherCtr, so every step that
        /// touches a control must come after it.
        /// </summary>
        public WebExtensionReclaim()
        {
            reqInvList = new List<InvVolumeApp>();
            availableType = new List<int>();
            queryParams = new List<string>();
            sPath = System.IO.Path.Combine(PropertyUtil.GetValue("SYSTEM_LOG_FILE_PATH"), "WebExtension.xml");
            bDebug = false;
            logger = LogUtil.GetLogger<WebExtensionReclaim>();
            components = null;

            //添加消息过滤器 过滤发票列表区域内的鼠标右键事件
            Application.AddMessageFilter(this);
            // Builds the layout and looks up the controls by name; the filter registered just
            // before is removed again in Form_Closing.
            InitOtherCtr();
            //初始化可用票种
            InitAvailableType();

            //首先设置查询起止日期
            DateTime dtBegin = DateTime.Now, dtEnd = DateTime.Now;
            // Overwrites the DateTime.Now defaults with the range supplied by
            // InvoiceHelper.GetCardMonthRange, so both pickers open on that range.
            InvoiceHelper.GetCardMonthRange(out dtBegin, out dtEnd);
            dateTimePickerBegin.Value = dtBegin;
            dateTimePickerEnd.Value = dtEnd;

            //初始化页面的票种 ，只可用票种出现
            InitInvVolType();
            //初始化指定发起人选项
            InitComBoxSelectWho();
            //初始化回收机器
            initRecMachine();

            // The type and initiator boxes accept only listed items, so their SelectedValue is
            // always one of the "id" values bound below.
            cmbVoleType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbSelectWho.DropDownStyle = ComboBoxStyle.DropDownList;
            //所有的字母加数字
            cmbTaxEquipment.DropDownStyle = ComboBoxStyle.DropDown;
            // Stays disabled until showRurnList has put at least one row in the grid.
            buttonReclaim.Enabled = false;
        }

        /// <summary>
        /// 初始化票种信息
        /// </summary>
        private void InitInvVolType()
        {
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("value");
                dt.Columns.Add("id");

                //全部
                DataRow dr = dt.NewRow();
                dr["value"] = "全部";
                // An empty id is sent to the service unchanged as the type filter, so the "全部" row
                // means no type filter.
                dr["id"] = "";
                dt.Rows.Add(dr);
                //判断企业类型
                if (TaxCardInstance.QYLX.ISZYFP)
                {
                    dr = dt.NewRow();
                    dr["value"] = "增值税专用发票";
                    dr["id"] = "0";
                    dt.Rows.Add(dr);
                }
                if (TaxCardInstance.QYLX.ISPTFP)
                {
                    dr = dt.NewRow();
                    dr["value"] = "增值税普通发票";
                    dr["id"] = "2";
                    dt.Rows.Add(dr);
                }
                if (TaxCardInstance.QYLX.ISJDC)
                {
                    dr = dt.NewRow();
                    dr["value"] = "机动车销售统一发票";
                    dr["id"] = "12";
                    dt.Rows.Add(dr);
                }
                if (TaxCardInstance.QYLX.ISPTFPJSP)
                {
                    dr = dt.NewRow();
                    dr["value"] = "增值税普通发票";
                    dr["id"] = "41";
                    dt.Rows.Add(dr);
                }
                if (TaxCardInstance.QYLX.ISPTFPDZ)
                {
                    dr = dt.NewRow();
                    dr["value"] = "增值税电子普通发票";
                    dr["id"] = "51";
                    dt.Rows.Add(dr);
                }
                // Member names are set before DataSource so the binding uses the "id" and "value"
                // columns from the start; rows exist only for types the tax card flags allow.
                cmbVoleType.ValueMember = "id";
                cmbVoleType.DisplayMember = "value";
                cmbVoleType.DataSource = dt;
            }
            catch (BaseException ex)
            {
                // Errors are logged through log4net and then shown by ExceptionHandler; the combo
                // box is left unbound if building the table failed.
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 初始化指定发起人员信息
        /// </summary>
        private void InitComBoxSelectWho()
        {
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("value");
                dt.Columns.Add("id");

                //全部
                DataRow dr = dt.NewRow();
                // The first row carries an empty id, which GetQueryParams sends as the fourth
                // request value.
                dr["value"] = "全部";
                dr["id"] = "";
                dt.Rows.Add(dr);

                //添加定额专票人员信息
                dr = dt.NewRow();
                dr["value"] = "定额人员";
                // The ids "10" and "20" reach the request unchanged through SelectedValue.
                dr["id"] = "10";
                dt.Rows.Add(dr);

                //添加公共人员信息
                dr = dt.NewRow();
                dr["value"] = "公共人员";
                dr["id"] = "20";
                dt.Rows.Add(dr);

                cmbSelectWho.ValueMember = "id";
                cmbSelectWho.DisplayMember = "value";
                cmbSelectWho.DataSource = dt;
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

       /// <summary>
       /// 初始化回收机器
       /// </summary>
        private void initRecMachine()
       {
           try
           {
               // Only the "全部" row is bound; any other machine number is typed into the editable
               // text, and GetQueryParams reads Text, not SelectedValue.
               DataTable dt = new DataTable();
               dt.Columns.Add("value");
               dt.Columns.Add("id");

               //全部
               DataRow dr = dt.NewRow();
               dr["value"] = "全部";
               dr["id"] = "";
               dt.Rows.Add(dr);

               cmbTaxEquipment.ValueMember = "id";
               cmbTaxEquipment.DisplayMember = "value";
               cmbTaxEquipment.DataSource = dt;
           }
           catch (BaseException ex)
           {
               logger.Error(ex.Message);
               ExceptionHandler.HandleError(ex);
           }
           catch (Exception ex)
           {
               logger.Error(ex.Message);
               ExceptionHandler.HandleError(ex);
           }
       }

       /// <summary>
       /// 过滤发票列表区域内的鼠标右键消息
       /// </summary>
       /// <param name="m"></param>
       /// <returns></returns>
        public bool PreFilterMessage(ref Message m)
        {
            // Builds the list area from grpDataShow's location and size and tests it against the
            // cursor converted to this form's client coordinates.
            Rectangle rect = new Rectangle(grpDataShow.Location,grpDataShow.Size);
            if (rect.Contains(PointToClient(MousePosition)))
            {
                // Returning true stops the message from being dispatched to any control, so all
                // three right-button messages are dropped inside the area; everything else passes
                // on.
                switch (m.Msg)
                {
                    case 0x0204://WM_RBUTTONDOWN
                        //过滤 鼠标右键按下 事件
                        return true;
                    case 0x0205://WM_RBUTTONUP
                        //过滤 鼠标右键抬起 事件
                        return true;
                    case 0x0206://WM_RBUTTONDBLCLK
                        //过滤 鼠标右键双击 事件
                        return true;
                    default:
                        return false;
                }
            }
            // Outside the area no message is held back, so right-clicks elsewhere behave normally.
            return false;
        }

        /// <summary>
        /// 初始化可用票种
        /// </summary>
        private void InitAvailableType()
        {
            // Each flag adds one code, so a card with none of the flags leaves the list empty.
            if (TaxCardInstance.QYLX.ISZYFP)
            {
                availableType.Add(0);
            }
            if (TaxCardInstance.QYLX.ISPTFP)
            {
                availableType.Add(2);
            }
            if (TaxCardInstance.QYLX.ISJDC)
            {
                availableType.Add(12);
            }
            if (TaxCardInstance.QYLX.ISPTFPJSP)
            {
                availableType.Add(41);
            }
            if (TaxCardInstance.QYLX.ISPTFPDZ)
            {
                availableType.Add(51);
            }
        }

       #endregion

       #region 私有方法

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        private List<ExtendedInvVolumeApp> AnalyzeData(XmlDocument xmlDocument)
        {
            //判断返回结果
            XmlNode returnCodeNode = xmlDocument.SelectSingleNode("business/returnStateInfo/returnCode");
            XmlNode returnMsgNode = xmlDocument.SelectSingleNode("business/returnStateInfo/returnMessage");

            List<ExtendedInvVolumeApp> qtyList = new List<ExtendedInvVolumeApp>();

            // Only the code "0000" is treated as success; any other code shows the returned code
            // and message and yields an empty list.
            if (returnCodeNode.InnerText.Equals("0000"))
            {
                //获取主发票段
                ExtendedInvVolumeApp main = null;
                ExtendedInvVolumeApp second = null;
                UnlockInvoice mainInvoice = null;
                // Reads a volume from the tax card; if RetCode is not zero, the card error is
                // shown and the empty list is returned, and showRurnList then reports that nothing
                // was found.
                mainInvoice = TaxCardInstance.NRetInvGetMainUnlocks();

                if (!(TaxCardInstance.RetCode == 0))
                {
                    MessageManager.ShowMsgBox(TaxCardInstance.ErrCode);
                    return qtyList;
                }
                // An empty or blank Buffer leaves main null, and then normal-type volumes are kept
                // without the repeat check.
                if (!InvoiceHelper.IsEmptyBuffer(mainInvoice.Buffer))
                {
                    main = new ExtendedInvVolumeApp();
                    main.InvType = Convert.ToByte(mainInvoice.Kind);
                    main.TypeCode = mainInvoice.TypeCode;
                    main.HeadCode = Convert.ToUInt32(mainInvoice.Number);
                    main.Number = Convert.ToUInt16(mainInvoice.Count);
                }
                // A second call to the same method fills second, which the repeat check uses for
                // lockable types; the same RetCode rule applies.
                mainInvoice = TaxCardInstance.NRetInvGetMainUnlocks(); 
                if (!(TaxCardInstance.RetCode == 0))
                {
                    MessageManager.ShowMsgBox(TaxCardInstance.ErrCode);
                    return qtyList;
                }
                if (!InvoiceHelper.IsEmptyBuffer(mainInvoice.Buffer))
                {
                    second = new ExtendedInvVolumeApp();
                    second.InvType = Convert.ToByte(mainInvoice.Kind);
                    second.TypeCode = mainInvoice.TypeCode;
                    second.HeadCode = Convert.ToUInt32(mainInvoice.Number);
                    second.Number = Convert.ToUInt16(mainInvoice.Count);
                }

                // Each child named "volume" becomes one list entry; children with other names are
                // skipped.
                XmlNode volumenodes = xmlDocument.SelectSingleNode("business/responseData/content/volumes");
                XmlNodeList list = volumenodes.ChildNodes;
                foreach (XmlNode node in list)
                {
                    // The cast needs every child of "volumes" to be an element; text or comment
                    // nodes there would throw InvalidCastException.
                    XmlElement element = (XmlElement)node;
                    //获取回收发票的信息列表
                    if (element.Name.Equals("volume"))
                    {
                        ExtendedInvVolumeApp invVolumeApp = new ExtendedInvVolumeApp();
                        XmlNodeList volumeNodes = element.ChildNodes;
                        //循环每个子结点
                        foreach (XmlNode volumeNode in volumeNodes)
                        {
                            // Fields are matched by element name, so their order in the reply does
                            // not matter and a missing element leaves the field at its default.
                            if (volumeNode.Name.Equals("machineNum"))//发票机编号
                            {
                                invVolumeApp.machineNum = volumeNode.InnerText;
                            }
                            else if (volumeNode.Name.Equals("invType"))//发票大类
                            {
                                invVolumeApp.InvType = Convert.ToByte(volumeNode.InnerText);
                            }
                            else if (volumeNode.Name.Equals("typeCode"))//发票代码
                            {
                                invVolumeApp.TypeCode = volumeNode.InnerText;
                            }
                            else if (volumeNode.Name.Equals("headCode"))//发票起始代码
                            {
                                invVolumeApp.HeadCode = Convert.ToUInt32(volumeNode.InnerText);
                            }
                            else if (volumeNode.Name.Equals("number"))//发票份数
                            {
                                invVolumeApp.Number = Convert.ToUInt16(volumeNode.InnerText);
                            }
                            else if (volumeNode.Name.Equals("volumeStatus"))//发票段状态
                            {
                                invVolumeApp.volumeStatus = volumeNode.InnerText;
                            }
                            else if (volumeNode.Name.Equals("buyDate"))//发票购买日期
                            {
                                // The value is read by position: characters 0–3 are the year, 4–5
                                // the month, 6–7 the day, 8–9 the hour and 10–11 the minute; a
                                // string shorter than 12 characters throws.
                                String dateTmp = volumeNode.InnerText;
                                //例如20150603051848
                                int year = Convert.ToInt32(dateTmp.Substring(0, 4));
                                int mon = Convert.ToInt32(dateTmp.Substring(4, 2));
                                int day = Convert.ToInt32(dateTmp.Substring(6, 2));
                                int hour = Convert.ToInt32(dateTmp.Substring(8, 2));
                                int min = Convert.ToInt32(dateTmp.Substring(10, 2));
                                // Any seconds in the string are ignored, so the buy date always
                                // has zero seconds.
                                int sec = Convert.ToInt32("00");
                                DateTime date = new DateTime(year, mon, day, hour, min, sec);
                                invVolumeApp.BuyDate = date;
                            }
                        }

                        // For type 51 volumes held by these two statuses, the machine column shows
                        // "全部" in place of the returned number.
                        if (51 == invVolumeApp.InvType && (string.Equals("公共人员", invVolumeApp.volumeStatus) || string.Equals("税局人员", invVolumeApp.volumeStatus)))
                        {
                            invVolumeApp.machineNum = "全部";
                        }

                        //回收发票主副卡剔除
                        if (InvoiceHelper.IsNormalInvType(invVolumeApp.InvType) && (null == main || !DownloadCommon.CheckRepeat(main, invVolumeApp)))
                        {
                            // Kept when the type is a normal one and main is absent or CheckRepeat
                            // finds no match against it.
                            qtyList.Add(invVolumeApp);
                        }
                        else if (InvoiceHelper.IsLockableInvType(invVolumeApp.InvType) && (null == second || !DownloadCommon.CheckRepeat(second, invVolumeApp)))
                        {
                            // Otherwise kept when the type is lockable and second is absent or
                            // does not match; a volume that fails both tests is dropped from the
                            // list.
                            qtyList.Add(invVolumeApp);
                        }
                    }
                }
            }
            else
            {
                // Shows the return message followed by the return code; the list stays empty.
                MessageManager.ShowMsgBox(returnMsgNode.InnerText + "，错误编码：" + returnCodeNode.InnerText);
            }
            return qtyList;
        }

        /// <summary>
        /// 参数获取
        /// </summary>
        /// <returns></returns>
        private bool GetReclaimList()
        {
            // Cleared first so a second click does not keep volumes from an earlier selection.
            reqInvList.Clear();
            foreach (DataGridViewRow dr in dataGridViewReclaim.Rows)
            {
                // The "选择" column is typed bool and every row starts as false, so the cast holds
                // for rows built by showRurnList.
                if ((bool)dr.Cells["选择"].Value)
                {
                    InvVolumeApp volume = new InvVolumeApp();
                    // The type code is recovered from the display name that GetInvTypeName wrote,
                    // so the two helpers must map names and codes the same way.
                    volume.InvType = InvoiceHelper.ParseInvTypeCode(dr.Cells["发票种类"].Value.ToString());
                    volume.TypeCode = dr.Cells["发票代码"].Value.ToString();
                    volume.HeadCode = Convert.ToUInt32(dr.Cells["起始号码"].Value.ToString());
                    volume.Number = Convert.ToUInt16(dr.Cells["发票份数"].Value.ToString());
                    reqInvList.Add(volume);
                }
            }
            // With nothing ticked the user is told and the caller stops before opening the dialog.
            if (0 >= reqInvList.Count)
            {
                MessageManager.ShowMsgBox("请选择将要回收的发票！");
                return false;
            }

            return true;
        }

        #endregion

        #region 事件
        /// <summary>
        /// The filter is application-wide, so without this removal it would keep running for this
        /// form after it closes.
        /// </summary>
        private void Form_Closing(Object sender, FormClosingEventArgs e)
        {
            //移除保存的消息过滤器
            Application.RemoveMessageFilter(this); 
        }

        private void checkBoxBegin_CheckedChanged(object sender, EventArgs e)
        {
            // An unticked box disables its picker, and GetQueryParams then sends an empty string
            // for that date.
            dateTimePickerBegin.Enabled = checkBoxBegin.Checked;
        }      

        private void checkBoxEnd_CheckedChanged(object sender, EventArgs e)
        {
            dateTimePickerEnd.Enabled = checkBoxEnd.Checked;
        }

        /// <summary>
        /// 将所需发票出入发票回收箱
        /// </summary>
        private void bt_InToBox_Click_1(Object sender, EventArgs e)
        {
            // Builds reqInvList from the ticked rows; nothing happens if none are ticked.
            if (!GetReclaimList())
            {
                return;
            }
            // The confirmation dialog gets the same list object that the caller can read
            // afterwards.
            InvInfoMsg form = new InvInfoMsg(OperationType.webExtensionReclaimConfirm);
            form.InsertInvVolume(reqInvList);
            DialogResult dr = form.ShowDialog();
            if (DialogResult.Yes == dr)
            {
                // Only a Yes answer closes this form, with OK as its result; any other answer
                // leaves the form open with its list.
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        //限制发票机输入选择项 不输入序号为月份 大数
        private void mtb_TaxEquipment_KeyPress1(Object sender, KeyPressEventArgs e)
        {
            // Keeps the typed machine number to at most five digits, which matches the 1–29999
            // range checked in GetQueryParams.
            try
            {
                //过滤退格键的限制
                if (e.KeyChar.ToString().Equals("\b"))
                {
                    // Backspace always passes, even at full length, so the user can shorten the
                    // text.
                    e.Handled = false;
                    return;
                }

                //限制输入长度
                if (cmbTaxEquipment.Text.Length >= 5 && cmbTaxEquipment.SelectedText.Length <= 0)
                {
                    // At five characters a key is refused unless some text is selected, because
                    // the key would then replace the selection.
                    e.Handled = true;
                    return;
                }
                else
                {
                    //限制输入类型必须是数字
                    if (!Char.IsDigit(e.KeyChar))
                    {
                        // Any non-digit key is refused.
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        //判定是否是月份  不限制第一位的值
                        if (0 < cmbTaxEquipment.Text.IndexOf("月") || 0 < cmbTaxEquipment.Text.IndexOf("个"))
                        {
                            // When the text holds "月" or "个" after its first character, it is
                            // cleared and the digit still goes through (Handled stays false), so
                            // the box then holds just that digit.
                            cmbTaxEquipment.Text = "";
                            return;
                        }
                    }
                }              
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        // 构建并获取参数
        private bool GetQueryParams()
        {
            // Rebuilt on every call, so a failed check leaves the list empty and the query is not
            // sent.
            queryParams.Clear();

            string beginTime = string.Empty;
            string endTime = string.Empty;

            // The order of the dates is checked only when both are in use; an open end on either
            // side is not checked.
            if (checkBoxBegin.Checked && checkBoxEnd.Checked )//截止日期要大于开始时间
            {
                if (dateTimePickerBegin.Value > dateTimePickerEnd.Value)
                {
                    MessageManager.ShowMsgBox("起始日期应小于截止日期！");
                    return false;
                }              
            }

            // An empty text stops the query; an unchanged box shows "全部" and passes this check.
            if (string.Empty.Equals(cmbTaxEquipment.Text))
            {
                cmbTaxEquipment.Focus();
                MessageManager.ShowMsgBox("回收税控机不能为空！", new string[] { "请在回收税控机栏选择税控机!" });
                return false;
            }
            else
            {
                //不是月份 和个 判断输入值
                if (0 > cmbTaxEquipment.Text.IndexOf("月") && 0 > cmbTaxEquipment.Text.IndexOf("个"))
                {
                    //逐个判断发票机编号 是否为整数
                    char[] invSeDot = cmbTaxEquipment.Text.ToCharArray();             

                    // "全部" skips the digit and range checks and is sent later as an empty machine
                    // number.
                    bool isAll = 0 == string.Compare(cmbTaxEquipment.Text.ToString(), "全部");
                    if (!isAll)
                    {
                        // Each character must be a digit, so signs, spaces and letters are refused
                        // before Convert.ToInt32 runs.
                        for (int i = 0; i < invSeDot.Length; i++)
                        {
                            if (!Char.IsDigit(invSeDot[i]))
                            {
                                MessageManager.ShowMsgBox("非法输入！", new string[] { "请输入正确的税控机！", "税控机为1~29999" });
                                return false;
                            }
                        }
                    }                      

                    //判断税控机编号范围
                    if (!isAll && (Convert.ToInt32(cmbTaxEquipment.Text) < 1 || Convert.ToInt32(cmbTaxEquipment.Text) > 29999))
                    {
                        // For example, "0" or "30000" fails here, while "1" and "29999" pass.
                        cmbTaxEquipment.Focus();
                        MessageManager.ShowMsgBox("非法输入！", new string[] { "请输入正确的税控机！", "税控机为1~29999" });
                        return false;
                    }
                }          
            }

            //默认空则传空字符串
            if (checkBoxBegin.Checked)
            {
                // The date goes into the request as yyyy-MM-dd; an unticked box sends an empty
                // string, which the request treats as no limit.
                beginTime = dateTimePickerBegin.Value.ToString("yyyy-MM-dd");
            }
            else
            {
                beginTime = string.Empty;
            }

            if (checkBoxEnd.Checked)
            {
                endTime = dateTimePickerEnd.Value.ToString("yyyy-MM-dd");
            }
            else
            {
                endTime = string.Empty;
            }
            // AllocateCommon.CreateReturnListInput receives the values by position, so this order
            // must stay as it is.
            queryParams.Add(beginTime);
            queryParams.Add(endTime);
            queryParams.Add(cmbVoleType.SelectedValue.ToString());
            queryParams.Add(cmbSelectWho.SelectedValue.ToString());
            // The "全部" text becomes an empty machine number; text holding "月" or "个" skips
            // validation and is sent as typed.
            if("全部" == cmbTaxEquipment.Text){
                queryParams.Add("");
            }else{
                queryParams.Add(cmbTaxEquipment.Text);
            }

            return true;
        }

        /// <summary>
        /// 查询可以回收的发票
        /// </summary>
        private void btn_Query_Click_1(Object sender, EventArgs e)
        {
            // Clears any earlier selection before the list is replaced.
            reqInvList.Clear();
            //判断数据
            if (!GetQueryParams())
            {
                return;
            }

           // 发送数据到服务中心
            XmlDocument doc = AllocateCommon.CreateReturnListInput(queryParams);
            //如果是debug
            if (bDebug)
            {
                // Saved only when bDebug is set.
                doc.Save(sPath + ".request.xml");
            }
            string ret = string.Empty;
            // A non-zero result means the send failed; ret then holds the error text, which is
            // shown before returning.
            int iRet = HttpsSender.SendMsg("1119", doc.InnerXml, ref ret);
            if (iRet != 0)
            {
                MessageManager.ShowMsgBox(ret);
                return;
            }

            //接收数据，并解析
            XmlDocument xmlDocReturn = new XmlDocument();
            // A null resolver stops LoadXml from fetching any external resource named in the
            // reply.
            xmlDocReturn.XmlResolver = null;
            xmlDocReturn.LoadXml(ret);
            //如果是debug
            if (bDebug)
            {
                xmlDocReturn.Save(sPath + ".response.xml");
            }
            // AnalyzeData already shows its own errors, and in that case returns an empty list.
            List<ExtendedInvVolumeApp> qtyList = AnalyzeData(xmlDocReturn);
            //按票种、发票代码、起始号码排序
            List<ExtendedInvVolumeApp> ListModel = qtyList;
            // ListModel is the same list object as qtyList, so this sorts qtyList in place before
            // it is shown.
            ListModel.Sort(compaarTable);
            showRurnList(qtyList);
        }

        /// <summary>
        /// 展示回收发票列表
        /// </summary>
        /// <param name="ListModel"></param>
        private void showRurnList(List<ExtendedInvVolumeApp> ListModel)
        {
            // Any failure while filling the grid is logged and reported, and the grid keeps
            // whatever was cleared or bound before.
            try
            {
                //用户每次刷新时清除数据  剔除重复数据
                if (null != dataGridViewReclaim.DataSource)
                {
                    ((DataTable)dataGridViewReclaim.DataSource).Clear();
                }

                // An empty result leaves the emptied table bound and disables the reclaim button,
                // so rows from an earlier query cannot be returned.
                if (ListModel == null || ListModel.Count <= 0)
                {
                    MessageManager.ShowMsgBox("查询不到回收发票列表！", new string[] { "请检查是否存在可以回收的发票" });
                    buttonReclaim.Enabled = false;
                    return;
                }

                // These column names must match the ones InitOtherCtr formats and GetReclaimList
                // reads.
                DataTable dt = new DataTable();
                dt.Columns.Add("选择", typeof(bool));
                dt.Columns.Add("开票机编号", typeof(string));
                dt.Columns.Add("发票种类", typeof(string));
                dt.Columns.Add("发票代码", typeof(string));
                dt.Columns.Add("起始号码", typeof(string));
                dt.Columns.Add("终止号码", typeof(string));
                dt.Columns.Add("发票份数", typeof(string));
                dt.Columns.Add("领购日期", typeof(string));
                dt.Columns.Add("发票状态", typeof(string));


                foreach (ExtendedInvVolumeApp model in ListModel)
                {
                    DataRow drow = dt.NewRow();
                    // Every row starts unticked, so the user must pick volumes explicitly.
                    drow["选择"] = false;
                    drow["开票机编号"] = model.machineNum.ToString();
                    drow["发票种类"] = InvoiceHelper.GetInvTypeName(model.InvType);
                    drow["发票代码"] = model.TypeCode;
                    drow["起始号码"] = InvoiceHelper.FormatCodeNumber(model.HeadCode);
                    // The end number comes from InvoiceHelper.GetLastNumber on the whole volume
                    // and is cast to uint for formatting.
                    drow["终止号码"] = InvoiceHelper.FormatCodeNumber((uint)InvoiceHelper.GetLastNumber(model));
                    drow["发票份数"] = Convert.ToString(model.Number);
                    drow["领购日期"] = model.BuyDate.ToString("yyyy-MM-dd");
                    drow["发票状态"] = model.volumeStatus;
                    dt.Rows.Add(drow);
                }
                // Binding a new table replaces the old one, and the reclaim button is enabled only
                // once rows exist.
                dataGridViewReclaim.DataSource = dt;
                buttonReclaim.Enabled = true;
            }
            catch (BaseException ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 数据排序
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static int compaarTable(ExtendedInvVolumeApp a, ExtendedInvVolumeApp b)
        {
            // Orders by InvType, then by TypeCode as a number, then by HeadCode, all ascending.
            if (a.InvType > b.InvType)
            {
                return 1;
            }
            else if (a.InvType == b.InvType)
            {
                // Codes are compared as Int64, so "0123" and "123" count as equal and the order
                // falls through to HeadCode.
                if (Convert.ToInt64(a.TypeCode) > Convert.ToInt64(b.TypeCode))
                {
                    return 1;
                }
                else if (Convert.ToInt64(a.TypeCode) == Convert.ToInt64(b.TypeCode))
                {
                    if (a.HeadCode > b.HeadCode)
                    {
                        return 1;
                    }
                    else if (a.HeadCode == b.HeadCode)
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
        }
        #endregion


        /// <summary>
        /// Disposes components when it is set, then lets the base class release the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码
        private void InitializeComponent1()
        {
            // The layout is not built here in code; the loader reads it from the XML file at
            // XMLPath at runtime.
            this.xmlComponentLoader1 = new XmlComponentLoader();
            this.SuspendLayout();

            // xmlComponentLoader1
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(1000, 350);
            this.xmlComponentLoader1.TabIndex = 4;
            this.xmlComponentLoader1.XMLPath = @"Res\XML\WebExTension\WebExTensionRec.xml";

            // WebReclaim
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 350);
            this.Controls.Add(this.xmlComponentLoader1);
            // Name, TabText and Text all use the same caption for the docked tab.
            this.Name = "回收发票";
            this.TabText = "回收发票";
            this.Text = "回收发票";
            this.ResumeLayout(false);
        }
        #endregion

        #region 控件初始化
        private System.Windows.Forms.DateTimePicker dateTimePickerEnd;
        private System.Windows.Forms.DateTimePicker dateTimePickerBegin;
        private Alritec.Framework.Plugin.Core.Controls.AlritecCHK checkBoxBegin;
        private Alritec.Framework.Plugin.Core.Controls.AlritecCHK checkBoxEnd;
        private Alritec.Framework.Plugin.Core.Controls.AlritecCMB cmbVoleType;      
        private Alritec.Framework.Plugin.Core.Controls.AlritecCMB cmbSelectWho;
        private Alritec.Framework.Plugin.Core.Controls.AlritecCMB cmbTaxEquipment;
        private Alritec.Framework.Plugin.Core.Controls.AlritecGRP grpDataShow;
        private Alritec.Framework.Plugin.Core.Controls.AlritecBTN button2;
        private Alritec.Framework.Plugin.Core.Controls.AlritecBTN buttonReclaim;
        private Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid dataGridViewReclaim;

        /// <summary>
        /// 初始化控件
        /// </summary>
        private void InitOtherCtr()
        {
            // The loader must exist before any control can be fetched from it by name.
            InitializeComponent1();
            
            // Each lookup depends on the layout XML having a control with exactly this name.
            dateTimePickerEnd = xmlComponentLoader1.GetControlByName<DateTimePicker>("dateTimePickerEnd");
            dateTimePickerBegin = xmlComponentLoader1.GetControlByName<DateTimePicker>("dateTimePickerBegin");
            checkBoxBegin = xmlComponentLoader1.GetControlByName<AlritecCHK>("checkBoxBegin");
            checkBoxEnd = xmlComponentLoader1.GetControlByName<AlritecCHK>("checkBoxEnd");
            cmbVoleType = xmlComponentLoader1.GetControlByName<AlritecCMB>("cmbVoleType");
            cmbSelectWho = xmlComponentLoader1.GetControlByName<AlritecCMB>("cmbSelectWho");
            cmbTaxEquipment = xmlComponentLoader1.GetControlByName<AlritecCMB>("cmbTaxEquipment");
            grpDataShow = xmlComponentLoader1.GetControlByName<AlritecGRP>("grpDataShow");
            button2 = xmlComponentLoader1.GetControlByName<AlritecBTN>("button2");
            buttonReclaim = xmlComponentLoader1.GetControlByName<AlritecBTN>("buttonReclaim");
            dataGridViewReclaim = xmlComponentLoader1.GetControlByName<CustomStyleDataGrid>("dataGridViewReclaim");
            

            // Handlers are wired here because the controls come from XML and not from designer
            // code.
            checkBoxBegin.CheckedChanged += new EventHandler(checkBoxBegin_CheckedChanged);
            checkBoxEnd.CheckedChanged += new EventHandler(checkBoxEnd_CheckedChanged);
            cmbTaxEquipment.KeyPress += new KeyPressEventHandler(mtb_TaxEquipment_KeyPress1);
            button2.Click += new EventHandler(btn_Query_Click_1);
            buttonReclaim.Click += new EventHandler(bt_InToBox_Click_1);
            //移除事件
            this.FormClosing += new FormClosingEventHandler(Form_Closing);

            // FullRowSelect and Fill sizing apply to whatever table showRurnList binds later.
            dataGridViewReclaim.AllowUserToDeleteRows = false;
            dataGridViewReclaim.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dataGridViewReclaim.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // These columns must already be in the grid from the layout, because the table is
            // bound only after a query; all but "选择" are read-only, so only the tick box can be
            // edited.
            dataGridViewReclaim.Columns["开票机编号"].ReadOnly = true;
            dataGridViewReclaim.Columns["发票种类"].ReadOnly = true;
            dataGridViewReclaim.Columns["发票代码"].ReadOnly = true;
            dataGridViewReclaim.Columns["起始号码"].ReadOnly = true;
            dataGridViewReclaim.Columns["终止号码"].ReadOnly = true;
            dataGridViewReclaim.Columns["发票份数"].ReadOnly = true;
            dataGridViewReclaim.Columns["领购日期"].ReadOnly = true;
            dataGridViewReclaim.Columns["发票状态"].ReadOnly = true;

            // Fill weights are relative shares of the width; here they add up to 91, so "发票种类" at
            // 18 gets about a fifth of it.
            dataGridViewReclaim.Columns["选择"].FillWeight = 8;
            dataGridViewReclaim.Columns["开票机编号"].FillWeight = 9;
            dataGridViewReclaim.Columns["发票种类"].FillWeight = 18;
            dataGridViewReclaim.Columns["发票代码"].FillWeight = 10;
            dataGridViewReclaim.Columns["起始号码"].FillWeight = 9;
            dataGridViewReclaim.Columns["终止号码"].FillWeight = 9;
            dataGridViewReclaim.Columns["发票份数"].FillWeight = 8;
            dataGridViewReclaim.Columns["领购日期"].FillWeight = 9;
            dataGridViewReclaim.Columns["发票状态"].FillWeight = 11;
        }
        #endregion
    }
}
