/*
 * Drives the form that asks for invoices to be processed remotely. At construction it reads the
 * tax card's invoice-kind permissions, rebuilds the list of available kinds from cached server
 * replies and prefills the contact fields. Clicking the address link runs QueryAvailableInvoices,
 * which queries the server again, refreshes the shared DataTable dt that feeds cmbSelectFP and
 * updates the reply caches. Each dt row's VALUE packs "code;start;kind"; the selection handler,
 * the request builders and btnConfirm_Click all split it by ';'. On confirm, input is validated, a
 * DATA/COMMON or a Service/PublicPart request is built according to the kind's group, and the
 * reply is parsed. The delivery address always comes from the static WebApplyAddressList.outAddr.
 */
using Alritec.Fwkp.Fplygl.Factory;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Invoices;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using WebApplyAddressStorage;

namespace Alritec.Fwkp.Fplygl.Form.WebApply {
    /// <summary>
    /// 协查信息录入窗体
    /// </summary>
    public partial class WebApplyInput : Alritec.Framework.Plugin.Core.Controls.DockForm {

        /// <summary>
        /// Every catch block in this form writes the exception message here before passing the
        /// exception to ExceptionHandler.HandleError.
        /// </summary>
        private log4net.ILog log = Alritec.Framework.Plugin.Core.Util.LogUtil.GetLogger<WebApplyInput>();

        /// <summary>
        /// 响应报文存放路径
        /// </summary>
        private string reqPath;

        /// <summary>
        /// 请求报文留存路径
        /// </summary>
        private string recPath;

        /// <summary>
        /// 是否保存请求与响应XML文件
        /// </summary>
        private bool save = false;

        /// <summary>
        /// 操作是否为机动员
        /// </summary>
        private bool isJsAdmin = false;

        /// <summary>
        /// 操作金税员发票使用统计所需信息
        /// </summary>
        private string statisticsPwd, statisticsUserName, statisticsCode;

        /// <summary>
        /// 发票类型id映射
        /// </summary>
        private Dictionary<string, int> idMapper;
      
        /// <summary>
        /// 当前税盘是否包含的发票种类权限
        /// </summary>
        private bool[] hasFplxPermission;

        /// <summary>
        /// 查询结果中是否包含该发票种类
        /// </summary>
        private bool[] fplxReturned;

        /// <summary>
        /// 可开发票种类表
        /// </summary>
        private DataTable dt;
        /// <summary>
        /// Created by BLLFactory under the key "WebApplyBLL". Only its GetAddress result is used,
        /// to show the default delivery address when mailed delivery is chosen.
        /// </summary>
        private readonly IWebApplyAddressStore _BLL;

        /// <summary>
        /// 添加构造函数
        /// </summary>
        public WebApplyInput(bool isJSAdmin) {
            // Cache and temporary files are addressed by appending a backslash and a file name to
            // reqPath, so response.xml, ETAXQYLXcx.xml and the output files all sit in the
            // WebApplyPath folder.
            reqPath = PropertyUtil.GetValue("WebApplyPath");
            // recPath receives copies of requests and replies, and only while save is true.
            recPath = PropertyUtil.GetValue("WebApplyPath");
            save = false;
            isJsAdmin = false;
            statisticsPwd = string.Empty;
            statisticsUserName = string.Empty;
            statisticsCode = string.Empty;
            idMapper = new Dictionary<string, int>();
            // Both arrays are indexed 0..5 in the order ZYFP, PTFP, JDC, HY, PTFPJSP, PTFPDZ, the
            // same order as idMapper and ConvertFPTC. MissingLogic compares them slot by slot.
            hasFplxPermission = new bool[6];
            fplxReturned = new bool[6];
            // dt stays the same object for the form's lifetime. The parsers append rows to it,
            // QueryAvailableInvoices clears it, and cmbSelectFP binds to it.
            dt = new DataTable();
            // Created outside the try block, so a failure here escapes the handlers below and
            // propagates out of the constructor.
            _BLL = BLLFactory.CreateInstant<IWebApplyAddressStore>("WebApplyBLL");
            try {
                // InitUI must run first. It builds the XML-loaded controls and wires their events,
                // and every later step touches those controls.
                InitUI();
                // The mapper must exist before InitComboxFplx, because both response parsers index
                // fplxReturned through idMapper.
                Init_Mapper();
                // Permission flags are read once here; a later query compares fresh replies
                // against these same flags.
                Init_AvaiableFP();
                // Clears the returned flags so that only cached replies parsed in InitComboxFplx
                // set them.
                InitPaperDrawerPermission();
                // Fills cmbQYLX with four rows before the admin switch below sets SelectedIndex 0
                // to 3 on it.
                InitFPLXComboBox();

                // Stored before any request is built. GenerateZYInputXml and GenerateDZInputXml
                // use it to take contact data from the configuration values instead of the text
                // boxes.
                this.isJsAdmin = isJSAdmin;
                if (isJSAdmin) {
                    //如果是机动员，则读取配置文件中的相关信息
                    statisticsCode = PropertyUtil.GetValue("JSYMM");
                    statisticsPwd = PropertyUtil.GetValue("ISSYSTEM");
                    statisticsUserName = PropertyUtil.GetValue("JSMC");

                    if (!string.IsNullOrEmpty(statisticsUserName)) {
                        // Setting Text fires txtLXR_TextChanged, which trims the value to 20
                        // Default-encoding bytes; the phone box below is trimmed the same way.
                        txtLXR.Text = statisticsUserName;
                    }
                    if (!string.IsNullOrEmpty(statisticsCode)) {
                        txtLXDH.Text = statisticsCode;
                    }
                    if (!string.IsNullOrEmpty(statisticsPwd)) {
                        string JSLX = statisticsPwd;
                        // Maps the configured type to a cmbQYLX row: JDCJSY selects row 0 (ZYFP),
                        // JSY row 1 (PTFP), JSYGY row 2 (JDC), and any other non-empty value row 3
                        // (HY). An empty setting leaves the selection unchanged.
                        switch (JSLX) {
                            case Common.FPGL_JSLX_JDCJSY:
                                cmbQYLX.SelectedIndex = 0;
                                break;
                            case Common.FPGL_JSLX_JSYGY:
                                cmbQYLX.SelectedIndex = 2;
                                break;
                            case Common.FPGL_JSLX_JSY:
                                cmbQYLX.SelectedIndex = 1;
                                break;
                            default:
                                cmbQYLX.SelectedIndex = 3;
                                break;
                        }
                    }
                } else {
                    // Non-admin users get only the phone prefilled, from the WebStatisticUserKey
                    // setting; the contact name stays empty.
                    txtLXDH.Text = PropertyUtil.GetValue("WebStatisticUserKey", "");                    
                }
                // Checking local printing fires rdoispz_CheckedChanged, which unchecks mailed
                // delivery and hides the address panel, so local printing is the starting choice.
                rdoispz.Checked = true;

                // The columns must exist before InitComboxFplx runs, because the parsers write
                // INFO and VALUE into new rows of dt.
                dt.Columns.Add("INFO", typeof(string));
                dt.Columns.Add("VALUE", typeof(string));
                // Fills the invoice list from cached reply files only. No server call is made
                // until the address link is clicked.
                InitComboxFplx();
            } catch (Framework.Plugin.Core.BaseException ex) {
                // Any failure above is logged and reported, but the form is still built, possibly
                // with some controls left unfilled.
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            }
        }
        
        /// <summary>
        /// 将发票类型名映射对应到额外字典中
        /// </summary>
        private void Init_Mapper() {
            // Keys are the invoice kind codes the server returns; a code missing from this map
            // makes the parsers' lookup throw KeyNotFoundException. Adding a key twice throws
            // ArgumentException, so this runs once, from the constructor.
            try {
                idMapper.Add("ZYFP", 0);
                idMapper.Add("PTFP", 1);
                idMapper.Add("JDC", 2);
                idMapper.Add("HY", 3);
                idMapper.Add("PTFPJSP", 4);
                idMapper.Add("PTFPDZ", 5);
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 根据序号返回发票种类
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string ConvertFPTC(int key) {
            try {
                // Reverse of idMapper: 0 gives "ZYFP", 4 gives "PTFPJSP", and any index outside
                // 0..5 gives "ELSE".
                switch (key) {
                    case 0:
                        return "ZYFP";
                    case 1:
                        return "PTFP";
                    case 2:
                        return "JDC";
                    case 3:
                        return "HY";
                    case 4:
                        return "PTFPJSP";
                    case 5:
                        return "PTFPDZ";
                    default:
                        return "ELSE";
                }
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                return string.Empty;
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// 判断当前登录用户是否纸质纳税人
        /// </summary>
        private bool IsZzNsr() {
            // True when the card permits special or ordinary paper invoices. Such taxpayers use
            // the DATA/COMMON query and the response.xml cache.
            if (TaxCardInstance.QYLX.ISPTFP || TaxCardInstance.QYLX.ISZYFP) {
                return true;
            }
            return false;
        }

        private bool IsDgNsr() {
            // True for JDC, HY or PTFPDZ permission; these use the Service/PublicPart query and
            // the ETAXQYLXcx.xml cache. A card can pass both checks, and then rows from both
            // replies go into dt.
            if (TaxCardInstance.QYLX.ISJDC || TaxCardInstance.QYLX.ISHY || TaxCardInstance.QYLX.ISPTFPDZ) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 初始化 企业类型
        /// </summary>
        private void InitFPLXComboBox() {
            try {
                // VALUE holds the kind code that non-admin requests send as cmbQYLX.SelectedValue.
                // The constructor's index switch relies on the row order 0 ZYFP, 1 PTFP, 2 JDC, 3
                // HY.
                DataTable comboBoxSouce = new DataTable();
                comboBoxSouce.Columns.Add("INFO");
                comboBoxSouce.Columns.Add("VALUE");

                DataRow tRow = comboBoxSouce.NewRow();

                tRow["INFO"] = "增值税专用发票";
                tRow["VALUE"] = "ZYFP";
                comboBoxSouce.Rows.Add(tRow);

                tRow = comboBoxSouce.NewRow();
                tRow["INFO"] = "增值税普通发票";
                tRow["VALUE"] = "PTFP";
                comboBoxSouce.Rows.Add(tRow);

                tRow = comboBoxSouce.NewRow();
                tRow["INFO"] = "机动车销售统一发票";
                tRow["VALUE"] = "JDC";
                comboBoxSouce.Rows.Add(tRow);

                tRow = comboBoxSouce.NewRow();
                tRow["INFO"] = "二手车销售统一发票";
                tRow["VALUE"] = "HY";
                comboBoxSouce.Rows.Add(tRow);

                // ValueMember and DisplayMember are set before DataSource, so the binding uses the
                // named columns as soon as it attaches.
                cmbQYLX.ValueMember = "VALUE";
                cmbQYLX.DisplayMember = "INFO";
                cmbQYLX.DataSource = comboBoxSouce;
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 初始化税盘权限信息
        /// </summary>
        private void Init_AvaiableFP() {
            try {
                // The slot order matches idMapper, so slot i here and fplxReturned[i] describe the
                // same invoice kind.
                hasFplxPermission[0] = TaxCardInstance.QYLX.ISZYFP;
                hasFplxPermission[1] = TaxCardInstance.QYLX.ISPTFP;
                hasFplxPermission[2] = TaxCardInstance.QYLX.ISJDC;
                hasFplxPermission[3] = TaxCardInstance.QYLX.ISHY;
                hasFplxPermission[4] = TaxCardInstance.QYLX.ISPTFPJSP;
                hasFplxPermission[5] = TaxCardInstance.QYLX.ISPTFPDZ;
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 初始化发票类型更改记录
        /// </summary>
        private void InitPaperDrawerPermission() {
            // Resets which kinds the last parsed reply contained. QueryAvailableInvoices calls
            // this before re-parsing, so earlier replies no longer count.
            for (int i = 0; i < 6; ++i) {
                fplxReturned[i] = false;
            }
        }

        /// <summary>
        /// 初始化查询信息缓存
        /// </summary>
        private void InitComboxFplx() {
            try {
                // Confirm stays disabled unless at least one invoice row is loaded below.
                btnConfirm.Enabled = false;
                // Paper taxpayers read their cached reply in the DATA/RETURN layout, which
                // DgAnalyzeRespXml parses.
                if (IsZzNsr()) {
                    string xmlpath = reqPath + "\\response.xml";
                    if (File.Exists(xmlpath)) {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.Load(reqPath + "\\response.xml");

                        string info = string.Empty;
                        bool flag = DgAnalyzeRespXml(xmldoc, out info);
                    }
                }

                // The other group reads the lowercase data/return_code layout cached as
                // ETAXQYLXcx.xml, which ZzAnalyzeRespXml parses. Its rows are appended after any
                // paper rows.
                if (IsDgNsr()) {
                    string xmlpath = reqPath + "\\ETAXQYLXcx.xml";
                    if (File.Exists(xmlpath)) {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.Load(reqPath + "\\ETAXQYLXcx.xml");

                        string info = string.Empty;
                        bool flag = ZzAnalyzeRespXml(xmldoc, out info);
                    }
                }

                // Selecting index 0 fires cmbSelectFP_SelectedIndexChanged, which splits the first
                // row's VALUE into the code and start-number labels and sets the delivery buttons.
                if (dt != null && dt.Rows.Count > 0) {
                    cmbSelectFP.ValueMember = "VALUE";
                    cmbSelectFP.DisplayMember = "INFO";
                    cmbSelectFP.DataSource = dt;
                    cmbSelectFP.SelectedIndex = 0;
                    btnConfirm.Enabled = true;

                    // 回显解析
                    bool hasdone = false;
                    List<string> donelist = null;
                    List<string> webapplylist = null;
                    // Only the boolean is acted on: if any kind differs between card permission
                    // and cached reply, message INP-100106 is shown.
                    hasdone = MissingLogic(out donelist, out webapplylist);
                    if (hasdone) {
                        Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-100106");
                    }
                } else {
                    // With no cached rows both labels are blanked and confirm stays disabled, so
                    // the user has to query through the address link.
                    lbFPDM.Text = string.Empty;
                    lbFPKSHM.Text = string.Empty;
                }
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 比较税盘权限与查询结果，返回两者不一致的发票种类。
        /// </summary>
        /// <param name="permittedNotReturned">税盘有权限但查询结果中没有的发票种类</param>
        /// <param name="returnedNotPermitted">查询结果中有但税盘没有权限的发票种类</param>
        /// <returns></returns>
        private bool MissingLogic(out List<string> permittedNotReturned, out List<string> returnedNotPermitted) {
            try {
                // left collects kinds the card permits but the reply lacked; right collects kinds
                // the reply listed without card permission.
                List<string> leftFPZL = new List<string>();
                List<string> rightFPZL = new List<string>();

                for (int i = 0; i < 6; ++i) {
                    // XOR is true only when the two flags differ. Example: the card permits ZYFP
                    // and PTFP, and the reply lists ZYFP and PTFPDZ. Slot 1 goes to left as
                    // "PTFP", slot 5 goes to right as "PTFPDZ", and the method returns true.
                    if (hasFplxPermission[i] ^ fplxReturned[i]) {
                        if (hasFplxPermission[i]) {
                            leftFPZL.Add(ConvertFPTC(i));
                        }
                        else {
                            rightFPZL.Add(ConvertFPTC(i));
                        }
                    }
                }

                permittedNotReturned = leftFPZL;
                returnedNotPermitted = rightFPZL;

                if (leftFPZL.Count > 0 || rightFPZL.Count > 0) {
                    return true;
                }
                return false;
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                // On failure both lists are null and the result is false, so callers show no
                // message.
                permittedNotReturned = null;
                returnedNotPermitted = null;
                return false;
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                permittedNotReturned = null;
                returnedNotPermitted = null;
                return false;
            }
        }

        /// <summary>
        /// 修改 ComboBoxFP 展示当前选中可开发票信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbSelectFP_SelectedIndexChanged(object sender, EventArgs e) {
            try {
                // Index -1 (no row, as when DataSource is set to null) clears the labels instead.
                if (cmbSelectFP.SelectedIndex >= 0) {
                    // VALUE is "code;start;kind" as the parsers build it. For "A;B;HY" the code
                    // label shows A, the start label shows B, and HY is tested below. A value with
                    // fewer than three parts throws IndexOutOfRangeException, which is caught
                    // below.
                    string[] values = cmbSelectFP.SelectedValue.ToString().Split(';');
                    lbFPDM.Text = values[0];
                    lbFPKSHM.Text = values[1];
                    string FPZL = cmbSelectFP.SelectedValue.ToString().Split(';')[2];
                    // HY invoices can only be printed locally. Local printing is forced on and
                    // both buttons are disabled until another kind is chosen.
                    if (FPZL.Equals("HY")) {
                        rdoispz.Checked = true;
                        rdoispz.Enabled = false;
                        rdoisjz.Enabled = false;
                    }
                    else {
                        rdoispz.Enabled = true;
                        rdoisjz.Enabled = true;
                    }
                }
                else {
                    lbFPDM.Text = string.Empty;
                    lbFPKSHM.Text = string.Empty;
                }
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 点击链接重新查询可开发票信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void llSelectAddress_Click(object sender, EventArgs e) {
            try {
                // QueryAvailableInvoices handles its own exceptions as well; these handlers only
                // catch what escapes it.
                QueryAvailableInvoices();
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 当选中寄送票出地单选按钮时，相应的弹出展示对应信、并更改标志位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdoisjz_CheckedChanged(object sender, EventArgs e) {
            // The handler runs on both check and uncheck. Only a check switches the other button
            // off and shows the address panel.
            if (rdoisjz.Checked) {
                rdoispz.Checked = false;
                flpSelect.Visible = true;
            }

            //获取此税控机的默认受票方的寄送地址信息
            WebApplyAddressInfo DefaultAddressInfo = _BLL.GetAddress();

            // The default address is fetched on every state change, so the label is rebuilt each
            // time. When an address exists it replaces WebApplyAddressList.outAddr, which the
            // request builders later read.
            lbXZDGR.Text = string.Empty;
            // With no default address the label stays empty, and btnConfirm_Click refuses mailed
            // delivery (INP-100189) until an address is chosen through btnSelect.
            if (DefaultAddressInfo != null) {
                lbXZDGR.Text += "收票方：" + DefaultAddressInfo.receiverName + System.Environment.NewLine;
                lbXZDGR.Text += "地    址：" + DefaultAddressInfo.address + System.Environment.NewLine;
                lbXZDGR.Text += "手机号码：" + DefaultAddressInfo.cellphone + System.Environment.NewLine;
                lbXZDGR.Text += "电    话：" + DefaultAddressInfo.landline + System.Environment.NewLine;
                lbXZDGR.Text += "邮    编：" + DefaultAddressInfo.postcode + System.Environment.NewLine;
                lbXZDGR.Text += "备    注：" + DefaultAddressInfo.memo + System.Environment.NewLine;
                WebApplyAddressList.outAddr = DefaultAddressInfo;
            }
        }

        /// <summary>
        /// 当选中本地发票打印时，相应更改两个标志位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdoispz_CheckedChanged(object sender, EventArgs e) {
            // Mirrors rdoisjz_CheckedChanged: checking local printing clears mailed delivery and
            // hides the panel. The label text and outAddr are left as they were.
            if (rdoispz.Checked) {
                rdoisjz.Checked = false;
                flpSelect.Visible = false;
            }
        }

        /// <summary>
        /// 展示声明
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbJFQYTJLS_Click(object sender, EventArgs e) {
            // Shown modally, so this form waits until the notice is closed.
            WebApplyLegalNotice webLegalNotice = new WebApplyLegalNotice(true);
            webLegalNotice.ShowDialog();
        }

        /// <summary>
        /// 弹出添加信息窗体，选择一个地址信息，用于前置页面数据依赖
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelect_Click(object sender, EventArgs e) {
            // The list dialog reports its choice through the static WebApplyAddressList.outAddr.
            // Only a DialogResult.Yes result rebuilds the label from it; any other result keeps
            // the previous address.
            WebApplyAddressList form = new WebApplyAddressList();
            DialogResult dr = form.ShowDialog();
            if (DialogResult.Yes == dr) {
                lbXZDGR.Text = string.Empty;
                lbXZDGR.Text += "收票方：" + WebApplyAddressList.outAddr.receiverName + System.Environment.NewLine;
                lbXZDGR.Text += "地    址：" + WebApplyAddressList.outAddr.address + System.Environment.NewLine;
                lbXZDGR.Text += "手机号码：" + WebApplyAddressList.outAddr.cellphone + System.Environment.NewLine;
                lbXZDGR.Text += "电    话：" + WebApplyAddressList.outAddr.landline + System.Environment.NewLine;
                lbXZDGR.Text += "邮    编：" + WebApplyAddressList.outAddr.postcode + System.Environment.NewLine;
                lbXZDGR.Text += "备    注：" + WebApplyAddressList.outAddr.memo + System.Environment.NewLine;
            }
        }

        /// <summary>
        /// 取消按钮，关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// 界面判定填入信息后，点击提交按钮触发服务器连接工作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfirm_Click(object sender, EventArgs e) {
            try {
                // An offline tax card stops the submission before any validation, and the form
                // stays open.
                if (TaxCardInstance.IsOffLineInv()) {
                    Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-100171");
                    return;
                }
                else {
                    XmlDocument indoc, outdoc;
                    string outmsg;
                    int outnum; string[] msgArgs;
                    // Checks run in order and stop at the first failure, leaving the form open:
                    // empty start number, start number above lbFPKSHM, zero, empty contact, empty
                    // phone, and mailed delivery without an address.
                    if (txtFPQSHM.Text.Equals(string.Empty)) {
                        msgArgs = new string[1] { "号码不能为空" };
                        Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-100146", msgArgs);
                    }
                    else if (Convert.ToInt32(txtFPQSHM.Text) > Convert.ToInt32(lbFPKSHM.Text)) {
                        // Both sides are parsed as integers, so leading zeros don't matter:
                        // entering 120 against a label of "0100" compares 120 > 100 and lands
                        // here. A label that is not a number makes Convert throw, which the outer
                        // handlers log and report.
                        Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-100119");
                    }
                    else if (Convert.ToInt32(txtFPQSHM.Text) == Convert.ToInt32(0)) {
                        // An entered 0 passes the range check above and is rejected here.
                        Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-100154");
                    }
                    else if (txtLXR.Text.Equals(string.Empty)) {
                        msgArgs = new string[1] { "联系人不能为空" };
                        Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-100146", msgArgs);
                    }
                    else if (txtLXDH.Text.Equals(string.Empty)) {
                        msgArgs = new string[1] { "联系电话不能为空" };
                        Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-100146", msgArgs);
                    }
                    else if (rdoisjz.Checked && lbXZDGR.Text.Equals(string.Empty)) {
                        Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-100189");
                    }
                    else {
                        outmsg = string.Empty;
                        outnum = 0;
                        // The kind is the third part of the selected VALUE. WebAddressHelper sorts
                        // it into the first group, sent as a DATA/COMMON request, or the second,
                        // sent as a Service/PublicPart request. Both use the service name
                        // inv_web_ycapply_request.
                        string fplx = cmbSelectFP.SelectedValue.ToString().Split(';')[2];
                        bool isFirstGroup = WebAddressHelper.IsFirstGroupType(fplx);
                        bool isSecondGroup = WebAddressHelper.IsSecondGroupType(fplx);

                        if (isFirstGroup) {
                            // The builders return null if building fails; reading InnerXml on null
                            // then throws, and the outer handlers report it.
                            indoc = GenerateZYInputXml();
                            // Copies of requests and replies are written under recPath only while
                            // save is true.
                            if (save) {
                                indoc.Save(recPath + "\\inv_web_ycapply_request_input.xml");
                            }
                            outnum = Framework.Plugin.Core.Https.HttpsSender.SendMsg("inv_web_ycapply_request", indoc.InnerXml, ref outmsg);
                        }
                        else if (isSecondGroup)
                        {
                            indoc = GenerateDZInputXml();
                            if (save)
                            {
                                indoc.Save(recPath + "\\inv_web_ycapply_request_input.xml");
                            }
                            outnum = Framework.Plugin.Core.Https.HttpsSender.SendMsg("inv_web_ycapply_request", indoc.InnerXml, ref outmsg);
                        }
                        // A non-zero result counts as a failed send: outmsg is shown and the form
                        // closes without parsing. If the kind is in neither group, outnum stays 0,
                        // nothing is sent and the form closes below.
                        if (outnum != 0) {
                            Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(outmsg);
                            this.Close();
                            return;
                        } else {
                            if (isFirstGroup) {
                                outdoc = new XmlDocument();
                                // The reply is parsed in the DATA/RETURN layout. A rejected
                                // request shows the server message and keeps the form open for
                                // correction.
                                outdoc.LoadXml(outmsg);
                                if (save) {
                                    outdoc.Save(recPath + "\\inv_web_ycapply_request_output.xml");
                                }
                                string outinfo = string.Empty;
                                bool ouflag = AnalyzeZyApplyRespXml(outdoc, out outinfo);
                                if (ouflag == false) {
                                    Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(outinfo);
                                    return;
                                }
                                else {
                                    // On acceptance the TIPS text is not shown; INP-100106 is
                                    // shown instead and the form closes at the end.
                                    Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-100106");
                                }
                            }
                            else if (isSecondGroup)
                            {
                                outdoc = new XmlDocument();
                                // Second-group replies carry DATA/RETURN_CODE and
                                // DATA/RESPONSE/TIPS, parsed by AnalyzeDzApplyRespXml. Failure and
                                // success are handled as for the first group.
                                outdoc.LoadXml(outmsg);
                                if (save)
                                {
                                    outdoc.Save(recPath + "\\inv_web_ycapply_request_output.xml");
                                }
                                string outinfo = string.Empty;
                                bool ouflag = AnalyzeDzApplyRespXml(outdoc, out outinfo);
                                if (ouflag == false)
                                {
                                    Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(outinfo);
                                    return;
                                }
                                else
                                {
                                    Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-100106");
                                }
                            }
                        }
                        // Reached after an accepted reply, or when the kind matched neither group.
                        this.Close();
                    }
                }
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// 生成纸票查询可开发票信息的请求XML
        /// </summary>
        /// <returns></returns>
        private XmlDocument GenerateZYQueryXml() {
            try {
                XmlDocument infodoc = new XmlDocument();
                // Declared as GBK. PreserveWhitespace is false while the document is built and
                // true before it is returned; callers send InnerXml.
                XmlDeclaration xmldecl = infodoc.CreateXmlDeclaration("1.0", "GBK", null);
                infodoc.PreserveWhitespace = false;
                infodoc.AppendChild(xmldecl);

                XmlElement returnEle = infodoc.CreateElement("DATA");
                infodoc.AppendChild(returnEle);

                XmlElement pubelement = infodoc.CreateElement("COMMON");
                returnEle.AppendChild(pubelement);

                //纳税人识别号
                XmlElement tax_code = infodoc.CreateElement("TAX_CODE");
                // Tax code, extension number, control machine number and driver version identify
                // the sender. The reply lists the invoice kinds and ranges available to it.
                tax_code.InnerText = TaxCardInstance.TaxCode;
                pubelement.AppendChild(tax_code);

                //分机号
                XmlElement tfjh = infodoc.CreateElement("PLATEID");
                tfjh.InnerText = TaxCardInstance.Machine.ToString();
                pubelement.AppendChild(tfjh);

                //税控机编号
                XmlElement ssjbh = infodoc.CreateElement("CTRLMACHINENUM");
                ssjbh.InnerText = TaxCardInstance.GetInvControlNum();
                pubelement.AppendChild(ssjbh);

                //驱动版本号
                XmlElement drvid = infodoc.CreateElement("VERSIONS");
                drvid.InnerText = TaxCardInstance.StateInfo.DriverVersion;
                pubelement.AppendChild(drvid);

                infodoc.PreserveWhitespace = true;
                return infodoc;
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                return null;
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// 生成电子发票查询可开发票信息的请求XML
        /// </summary>
        /// <returns></returns>
        private XmlDocument GenerateDZQueryXml() {
            try {
                XmlDocument infodoc = new XmlDocument();
                XmlDeclaration xmldecl = infodoc.CreateXmlDeclaration("1.0", "GBK", null);
                infodoc.PreserveWhitespace = false;
                infodoc.AppendChild(xmldecl);

                // The second-group query carries only the tax code, under a Service element with
                // fixed id and version attributes.
                XmlElement returnEle = infodoc.CreateElement("Service");
                returnEle.SetAttribute("id", "RequestTaxOfficeSelfProce");
                returnEle.SetAttribute("version", "1.0");
                infodoc.AppendChild(returnEle);

                XmlElement pubelement = infodoc.CreateElement("PublicPart");
                returnEle.AppendChild(pubelement);

                //纳税人识别号
                XmlElement tax_code = infodoc.CreateElement("DutyParagraph");
                tax_code.InnerText = TaxCardInstance.TaxCode;
                pubelement.AppendChild(tax_code);

                infodoc.PreserveWhitespace = true;
                return infodoc;
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                return null;
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// 生成纸票接口调用时的输入框数据XML文件
        /// </summary>
        /// <returns></returns>
        private XmlDocument GenerateZYInputXml() {
            try {
                XmlDocument infodoc = new XmlDocument();
                XmlDeclaration xmldecl = infodoc.CreateXmlDeclaration("1.0", "GBK", null);
                infodoc.PreserveWhitespace = false;
                infodoc.AppendChild(xmldecl);

                XmlElement returnEle = infodoc.CreateElement("DATA");
                infodoc.AppendChild(returnEle);

                XmlElement pubelement = infodoc.CreateElement("COMMON");
                returnEle.AppendChild(pubelement);

                //纳税人识别号
                XmlElement tax_code = infodoc.CreateElement("TAX_CODE");
                tax_code.InnerText = TaxCardInstance.TaxCode;
                pubelement.AppendChild(tax_code);

                //分机号        
                XmlElement tfjh = infodoc.CreateElement("PLATEID");
                tfjh.InnerText = TaxCardInstance.Machine.ToString();
                pubelement.AppendChild(tfjh);

                //税控机编号
                XmlElement ssjbh = infodoc.CreateElement("CTRLMACHINENUM");
                ssjbh.InnerText = TaxCardInstance.GetInvControlNum();
                pubelement.AppendChild(ssjbh);

                //驱动版本号
                XmlElement drvid = infodoc.CreateElement("VERSIONS");
                drvid.InnerText = TaxCardInstance.StateInfo.DriverVersion;
                pubelement.AppendChild(drvid);

                //数据信息
                XmlElement datas = infodoc.CreateElement("DATAS");
                // DATAS is nested inside COMMON, after the device fields, and holds the user's
                // input.
                pubelement.AppendChild(datas);

                XmlElement type_zyfp = infodoc.CreateElement("TYPE_ZYFP");
                // The kind code is the third part of the selected VALUE, e.g. "ZYFP" from
                // "code;number;ZYFP".
                type_zyfp.InnerText = cmbSelectFP.SelectedValue.ToString().Split(';')[2];
                datas.AppendChild(type_zyfp);

                //发票代码
                XmlElement isukey_dmfpdm = infodoc.CreateElement("EXT_DEVICE_CODE");
                // The invoice code comes from the label the combo handler fills, not from user
                // input; the start number comes from txtFPQSHM.
                isukey_dmfpdm.InnerText = lbFPDM.Text;
                datas.AppendChild(isukey_dmfpdm);

                //发票号码
                XmlElement isukey_dmfph = infodoc.CreateElement("EXT_INVOICE_ID");
                isukey_dmfph.InnerText = txtFPQSHM.Text;
                datas.AppendChild(isukey_dmfph);

                //企业类型
                XmlElement qylx = infodoc.CreateElement("INVTYPE");
                // An admin with a configured type sends that type unchanged. Otherwise an admin's
                // type is picked by the selected invoice row index: 0 JDCJSY, 1 JSYGY, 2 JSY, and
                // index 3 or above leaves INVTYPE empty. A non-admin sends the cmbQYLX value code.
                if (isJsAdmin) {
                    if (!string.IsNullOrEmpty(statisticsPwd)) {
                        qylx.InnerText = statisticsPwd;
                    }
                    else {
                        switch (cmbSelectFP.SelectedIndex) {
                            case 0:
                                qylx.InnerText = Common.FPGL_JSLX_JDCJSY;
                                break;
                            case 1:
                                qylx.InnerText = Common.FPGL_JSLX_JSYGY;
                                break;
                            case 2:
                                qylx.InnerText = Common.FPGL_JSLX_JSY;
                                break;
                        }
                    }
                }
                else {
                    qylx.InnerText = cmbQYLX.SelectedValue.ToString();
                }
                datas.AppendChild(qylx);

                //发票联系人
                XmlElement invcpnt = infodoc.CreateElement("RPTNAME");
                // Admins send the configured name and code, not the text box values, even if the
                // user edited those boxes.
                if (isJsAdmin) {
                    invcpnt.InnerText = statisticsUserName;
                }
                else {
                    invcpnt.InnerText = txtLXR.Text;
                }
                datas.AppendChild(invcpnt);

                //发票联系人电话
                XmlElement telpnu = infodoc.CreateElement("RPTTEL");
                if (isJsAdmin) {
                    telpnu.InnerText = statisticsCode;
                }
                else {
                    telpnu.InnerText = txtLXDH.Text;
                }
                datas.AppendChild(telpnu);

                //是否打印  1：是
                XmlElement whsfdy = infodoc.CreateElement("IS_PRINTER");
                // 1 for local printing, 0 for mailed delivery.
                whsfdy.InnerText = rdoispz.Checked ? "1" : "0";
                datas.AppendChild(whsfdy);

                //备注说明        
                XmlElement memoinf = infodoc.CreateElement("MEMO");
                // The memo text is already held to 400 Default-encoding bytes by the text box
                // handlers.
                memoinf.InnerText = txtFPNR.Text;
                datas.AppendChild(memoinf);

                //寄送地址
                XmlElement isjz = infodoc.CreateElement("ADDRES");
                // ADDRES is always present. It is empty for local printing and holds one
                // ADDRESS_ELEMENT for mailed delivery.
                datas.AppendChild(isjz);

                if (rdoisjz.Checked)
                {
                    XmlElement address_infor = infodoc.CreateElement("ADDRESS_ELEMENT");
                    isjz.AppendChild(address_infor);

                    //收件人
                    XmlElement shouJianRen = infodoc.CreateElement("COLLECT_NAME");
                    // The fields come from the static WebApplyAddressList.outAddr, the same object
                    // whose values lbXZDGR displays.
                    shouJianRen.InnerText = WebApplyAddressList.outAddr.receiverName;
                    address_infor.AppendChild(shouJianRen);

                    //收票人邮编
                    XmlElement shouPiaoRenYouBian = infodoc.CreateElement("COLLECT_POSTALCODE");
                    shouPiaoRenYouBian.InnerText = WebApplyAddressList.outAddr.postcode;
                    address_infor.AppendChild(shouPiaoRenYouBian);

                    //收票人地址
                    XmlElement shouPiaoRenDiZhi = infodoc.CreateElement("COLLECT_ADDRESS");
                    shouPiaoRenDiZhi.InnerText = WebApplyAddressList.outAddr.address;
                    address_infor.AppendChild(shouPiaoRenDiZhi);

                    //收票人固定电话
                    XmlElement shouPiaoRenGuDingDianHua = infodoc.CreateElement("COLLECT_FIXMOBILETEL");
                    shouPiaoRenGuDingDianHua.InnerText = WebApplyAddressList.outAddr.landline;
                    address_infor.AppendChild(shouPiaoRenGuDingDianHua);

                    //收票人手机电话
                    XmlElement shouPiaoRenShouJiDianHua = infodoc.CreateElement("COLLECT_TEL");
                    shouPiaoRenShouJiDianHua.InnerText = WebApplyAddressList.outAddr.cellphone;
                    address_infor.AppendChild(shouPiaoRenShouJiDianHua);

                    //备注信息
                    XmlElement shouPiaoRenBeiZhu = infodoc.CreateElement("MEMO");
                    shouPiaoRenBeiZhu.InnerText = WebApplyAddressList.outAddr.memo;
                    address_infor.AppendChild(shouPiaoRenBeiZhu);
                }
                infodoc.PreserveWhitespace = true;

                return infodoc;
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                return null;
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                return null;
            }
        }


        /// <summary>
        /// 生成电子发票接口调用时的输入框数据XML文件
        /// </summary>
        /// <returns></returns>
        private XmlDocument GenerateDZInputXml() {
            try {
                XmlDocument infodoc = new XmlDocument();
                XmlDeclaration xmldecl = infodoc.CreateXmlDeclaration("1.0", "GBK", null);
                infodoc.PreserveWhitespace = false;
                infodoc.AppendChild(xmldecl);

                XmlElement returnEle = infodoc.CreateElement("Service");
                returnEle.SetAttribute("id", "RequestTaxOfficeSelfProce");
                returnEle.SetAttribute("version", "1.0");
                infodoc.AppendChild(returnEle);

                XmlElement pubelement = infodoc.CreateElement("PublicPart");
                returnEle.AppendChild(pubelement);

                //纳税人识别号
                XmlElement tax_code = infodoc.CreateElement("DutyParagraph");
                // Unlike the first-group request, every field sits directly in PublicPart with
                // mixed-case names, and there is no extension number or driver version.
                tax_code.InnerText = TaxCardInstance.TaxCode;
                pubelement.AppendChild(tax_code);

                //税控机编号
                XmlElement ssjbh = infodoc.CreateElement("MachineNo");
                ssjbh.InnerText = TaxCardInstance.GetInvControlNum();
                pubelement.AppendChild(ssjbh);

                XmlElement type_zyfp = infodoc.CreateElement("InvType");
                type_zyfp.InnerText = cmbSelectFP.SelectedValue.ToString().Split(';')[2];
                pubelement.AppendChild(type_zyfp);

                //发票号码
                XmlElement isukey_dmfph = infodoc.CreateElement("ExtInvoiceID");
                isukey_dmfph.InnerText = txtFPQSHM.Text;
                pubelement.AppendChild(isukey_dmfph);

                //发票添加时间
                XmlElement fptjsj = infodoc.CreateElement("DateTime");
                // Timestamp from the tax card clock as 14 digits: four-digit year, month, day,
                // 24-hour hour, minute and second, with no separators.
                fptjsj.InnerText = TaxCardInstance.GetCardClock().ToString("yyyyMMddHHmmss");
                pubelement.AppendChild(fptjsj);

                //发票代码
                XmlElement isukey_dmfpdm = infodoc.CreateElement("ExtDeviceCode");
                isukey_dmfpdm.InnerText = lbFPDM.Text;
                pubelement.AppendChild(isukey_dmfpdm);

                //企业类型
                XmlElement qylx = infodoc.CreateElement("InvTypeName");
                // The type is chosen exactly as in GenerateZYInputXml and written to InvTypeName.
                if (isJsAdmin) {
                    if (!string.IsNullOrEmpty(statisticsPwd)) {
                        qylx.InnerText = statisticsPwd;
                    }
                    else {
                        switch (cmbSelectFP.SelectedIndex) {
                            case 0:
                                qylx.InnerText = Common.FPGL_JSLX_JDCJSY;
                                break;
                            case 1:
                                qylx.InnerText = Common.FPGL_JSLX_JSYGY;
                                break;
                            case 2:
                                qylx.InnerText = Common.FPGL_JSLX_JSY;
                                break;
                        }
                    }
                }
                else {
                    qylx.InnerText = cmbQYLX.SelectedValue.ToString();
                }
                pubelement.AppendChild(qylx);

                //发票联系人
                XmlElement invcpnt = infodoc.CreateElement("RptName");
                if (isJsAdmin) {
                    invcpnt.InnerText = statisticsUserName;
                }
                else {
                    invcpnt.InnerText = txtLXR.Text;
                }
                pubelement.AppendChild(invcpnt);

                //发票联系人电话
                XmlElement telpnu = infodoc.CreateElement("RptTel");
                if (isJsAdmin) {
                    telpnu.InnerText = statisticsCode;
                }
                else {
                    telpnu.InnerText = txtLXDH.Text;
                }
                pubelement.AppendChild(telpnu);

                //备注说明        
                XmlElement memoinf = infodoc.CreateElement("Memo");
                memoinf.InnerText = txtFPNR.Text;
                pubelement.AppendChild(memoinf);

                //是否本地打印
                XmlElement whsfdy = infodoc.CreateElement("IsLocalPrint");
                // "00" for local printing, "08" for mailed delivery.
                whsfdy.InnerText = rdoispz.Checked ? "00" : "08";
                pubelement.AppendChild(whsfdy);

                // AddressElement is added only for mailed delivery, with no empty wrapper for
                // local printing. Its fields also come in a different order: mobile before fixed
                // phone, then postcode.
                if (rdoisjz.Checked)
                {
                    XmlElement address_infor = infodoc.CreateElement("AddressElement");
                    pubelement.AppendChild(address_infor);

                    //收件人
                    XmlElement shouJianRen = infodoc.CreateElement("CollectName");
                    shouJianRen.InnerText = WebApplyAddressList.outAddr.receiverName;
                    address_infor.AppendChild(shouJianRen);

                    //收票人地址
                    XmlElement shouPiaoRenDiZhi = infodoc.CreateElement("CollectAddress");
                    shouPiaoRenDiZhi.InnerText = WebApplyAddressList.outAddr.address;
                    address_infor.AppendChild(shouPiaoRenDiZhi);

                    //收票人手机电话
                    XmlElement shouPiaoRenShouJiDianHua = infodoc.CreateElement("CollectPhone");
                    shouPiaoRenShouJiDianHua.InnerText = WebApplyAddressList.outAddr.cellphone;
                    address_infor.AppendChild(shouPiaoRenShouJiDianHua);

                    //收票人固定电话
                    XmlElement shouPiaoRenGuDingDianHua = infodoc.CreateElement("CollectFixPhone");
                    shouPiaoRenGuDingDianHua.InnerText = WebApplyAddressList.outAddr.landline;
                    address_infor.AppendChild(shouPiaoRenGuDingDianHua);

                    //收票人邮编
                    XmlElement shouPiaoRenYouBian = infodoc.CreateElement("CollectPostCode");
                    shouPiaoRenYouBian.InnerText = WebApplyAddressList.outAddr.postcode;
                    address_infor.AppendChild(shouPiaoRenYouBian);

                    //备注信息
                    XmlElement shouPiaoRenBeiZhu = infodoc.CreateElement("ReceiverMemo");
                    shouPiaoRenBeiZhu.InnerText = WebApplyAddressList.outAddr.memo;
                    address_infor.AppendChild(shouPiaoRenBeiZhu);
                }
                infodoc.PreserveWhitespace = true;
                return infodoc;
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                return null;
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// 解析响应文件
        /// </summary>
        /// <param name="xmldoc"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private bool DgAnalyzeRespXml(XmlDocument xmldoc, out string info) {
            try {   
                // Nodes are looked up by absolute path. A reply without them yields null, and the
                // resulting NullReferenceException is caught below and returned as info.
                XmlNode returncodenode = xmldoc.SelectSingleNode("DATA/RETURN/RETURNCODE");
                XmlNode returnmessagenode = xmldoc.SelectSingleNode("DATA/RETURN/RETURNMESSAGE");

                // Only "0000" counts as success. Any other code returns false with RETURNMESSAGE
                // as info and adds no rows.
                if (!returncodenode.InnerText.Equals("0000")) {
                    info = returnmessagenode.InnerText;
                    return false;
                }

                XmlNodeList xmlnodelist = xmldoc.SelectNodes("DATA/DATAS/RESULTS/RESULT");
                foreach (XmlNode xmlnode in xmlnodelist) {
                    string fplxdm;
                    fplxdm = xmlnode.SelectSingleNode("FPLXDM").InnerText;

                    // Marks the kind as returned for MissingLogic. A code absent from idMapper
                    // throws and stops the loop, while rows already added stay in dt.
                    fplxReturned[idMapper[fplxdm]] = true;

                    DataRow tDataRow = dt.NewRow();

                    XmlNodeList fplxxx = xmlnode.ChildNodes;
                    string fplxmc = string.Empty, fpdm = string.Empty, fpksh = string.Empty;
                    foreach (XmlNode node in fplxxx) {
                        if (node.Name.Equals("FPLXMC")) {
                            fplxmc = node.InnerText;
                        }
                        else if (node.Name.Equals("EXT_DEVICE_CODE")) {
                            fpdm = node.InnerText;
                        }
                        else if (node.Name.Equals("EXT_INVOICE_ID")) {
                            fpksh = node.InnerText;
                        }

                    }

                    // INFO is the kind name from FPLXMC, shown in the combo.
                    tDataRow["INFO"] = fplxmc;
                    // Packs code, start number and kind: code "C", start "N" and kind "PTFP" give
                    // "C;N;PTFP". A missing child leaves its part empty.
                    tDataRow["VALUE"] = fpdm + ";" + fpksh + ";" + fplxdm;

                    dt.Rows.Add(tDataRow);
                }

                info = string.Empty;
                return true;
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                info = ex.Message;
                return false;
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                info = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 解析返回的发票权限信息
        /// </summary>
        /// <param name="xmldoc"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private bool ZzAnalyzeRespXml(XmlDocument xmldoc, out string info) {
            try {
                // This layout uses lowercase element names under data, with rows under
                // data/response/rows.
                XmlNode returncodenode = xmldoc.SelectSingleNode("data/return_code");
                XmlNode returnmessagenode = xmldoc.SelectSingleNode("data/return_message");

                if (!returncodenode.InnerText.Equals("0000")) {
                    info = returnmessagenode.InnerText;
                    return false;
                }

                XmlNodeList xmlnodelist = xmldoc.SelectNodes("data/response/rows/row");
                foreach (XmlNode xmlnode in xmlnodelist) {
                    string fplxdm;
                    fplxdm = xmlnode.SelectSingleNode("EXT_INVOICE_TYPE").InnerText;

                    fplxReturned[idMapper[fplxdm]] = true;

                    DataRow tDataRow = dt.NewRow();

                    XmlNodeList fplxxx = xmlnode.ChildNodes;
                    string fplx = string.Empty, fpdm = string.Empty, fpksh = string.Empty;
                    foreach (XmlNode node in fplxxx) {
                        if (node.Name.Equals("EXT_INVOICE_TYPE")) {
                            fplx = node.InnerText;
                        }
                        else if (node.Name.Equals("EXT_DEVICE_CODE")) {
                            fpdm = node.InnerText;
                        }
                        else if (node.Name.Equals("EXT_INVOICE_ID")) {
                            fpksh = node.InnerText;
                        }

                    }

                    // INFO shows the kind code itself, since this layout has no separate name.
                    // VALUE has the same "code;start;kind" form as in DgAnalyzeRespXml.
                    tDataRow["INFO"] = fplx;
                    tDataRow["VALUE"] = fpdm + ";" + fpksh + ";" + fplxdm;
                    dt.Rows.Add(tDataRow);
                }

                info = string.Empty;
                return true;
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                info = ex.Message;
                return false;
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                info = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 解析上传增值税协查结果反馈信息
        /// </summary>
        /// <param name="indoc"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private bool AnalyzeZyApplyRespXml(XmlDocument indoc, out string info) {
            try {
                XmlNode returncodenode = indoc.SelectSingleNode("DATA/RETURN/RETURNCODE");
                XmlNode returnmessagenode = indoc.SelectSingleNode("DATA/RETURN/RETURNMESSAGE");

                // On "0000", info takes DATA/DATAS/TIPS. A success reply without TIPS throws and
                // is returned as a failure carrying the exception message.
                if (returncodenode.InnerText.Equals("0000")) {
                    info = indoc.SelectSingleNode("DATA/DATAS/TIPS").InnerText;
                    return true;
                }
                else {
                    info = returnmessagenode.InnerText;
                    return false;
                }
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                info = ex.Message;
                return false;
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                info = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 解析上传电子发票协查结果反馈信息
        /// </summary>
        /// <param name="indoc"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private bool AnalyzeDzApplyRespXml(XmlDocument indoc, out string info) {
            try {
                // Second-group replies put RETURN_CODE and RETURN_MESSAGE directly under DATA and
                // the tips under DATA/RESPONSE.
                XmlNode returncodenode = indoc.SelectSingleNode("DATA/RETURN_CODE");
                XmlNode returnmessagenode = indoc.SelectSingleNode("DATA/RETURN_MESSAGE");

                if (returncodenode.InnerText.Equals("0000")) {
                    info = indoc.SelectSingleNode("DATA/RESPONSE/TIPS").InnerText;
                    return true;
                }
                else {
                    info = returnmessagenode.InnerText;
                    return false;
                }
            } catch (Framework.Plugin.Core.BaseException ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                info = ex.Message;
                return false;
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
                info = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 向服务器查询可开发票信息，查询失败时使用本地留存的响应报文
        /// </summary>
        private void QueryAvailableInvoices() {
            try {
                // Disables confirm and resets both the returned flags and dt's rows, so the list
                // is rebuilt only from this query or the caches.
                btnConfirm.Enabled = false;
                InitPaperDrawerPermission();

                dt.Clear();
                // Paper group: query the server, and fall back to the cached response.xml when the
                // send fails or the reply is rejected.
                if (IsZzNsr()) {
                    XmlDocument indoc = GenerateZYQueryXml();

                    if (save) {
                        indoc.Save(recPath + "\\inv_web_get_ycapply_request_input.xml");
                    }

                    string outmsg = string.Empty;
                    int outnum = 0;
                    outnum = Framework.Plugin.Core.Https.HttpsSender.SendMsg("inv_web_get_ycapply_request", indoc.InnerXml, ref outmsg);
                    // On a failed send, outmsg is shown as the error and the cached reply, if
                    // there is one, fills dt instead.
                    if (outnum != 0) {
                        Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(outmsg);
                        if (File.Exists(reqPath + "\\response.xml")) {
                            XmlDocument xmldoc = new XmlDocument();
                            xmldoc.Load(reqPath + "\\response.xml");

                            string info = string.Empty;
                            bool flag = DgAnalyzeRespXml(xmldoc, out info);
                        }
                    }
                    else {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(outmsg);
                        // The live reply is written to a temporary output file, which is deleted
                        // once parsing is done, whether or not it succeeded.
                        xmldoc.Save(reqPath + "\\inv_web_get_ycapply_request_output.xml");

                        string info = string.Empty;
                        bool flag = DgAnalyzeRespXml(xmldoc, out info);
                        // A rejected or unparsable reply shows its message and falls back to the
                        // cache. An accepted one replaces the cache, so the next start of the form
                        // uses it.
                        if (!flag) {
                            Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(info);
                            if (File.Exists(reqPath + "\\response.xml")) {
                                xmldoc = new XmlDocument();
                                xmldoc.Load(reqPath + "\\response.xml");

                                info = string.Empty;
                                flag = DgAnalyzeRespXml(xmldoc, out info);
                            }
                        }
                        else {
                            xmldoc.Save(reqPath + "\\response.xml");
                        }
                        if (File.Exists(reqPath + "\\inv_web_get_ycapply_request_output.xml")) {
                            File.Delete(reqPath + "\\inv_web_get_ycapply_request_output.xml");
                        }
                    }
                }
                else {
                    // A card without paper permission deletes the paper cache, so InitComboxFplx
                    // cannot show stale rows from it.
                    if (File.Exists(reqPath + "\\response.xml")) {
                        File.Delete(reqPath + "\\response.xml");
                    }
                }
                // The second group repeats the same send, fallback and cache-update steps against
                // ETAXQYLXcx.xml, parsed by ZzAnalyzeRespXml; without permission that cache is
                // deleted.
                if (IsDgNsr()) {
                    XmlDocument indoc = GenerateDZQueryXml();

                    if (save) {
                        indoc.Save(recPath + "\\inv_web_get_etax_ycapply.xml");
                    }

                    string outmsg = string.Empty;
                    int tempResult = 0;
                    // Sent under the service name inv_web_get_etax_ycapply; a non-zero result is
                    // handled as a failed send.
                    tempResult = Framework.Plugin.Core.Https.HttpsSender.SendMsg("inv_web_get_etax_ycapply", indoc.InnerXml, ref outmsg);
                    if (tempResult != 0) {
                        Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(outmsg);
                        if (File.Exists(reqPath + "\\ETAXQYLXcx.xml")) {
                            XmlDocument xmldoc = new XmlDocument();
                            xmldoc.Load(reqPath + "\\ETAXQYLXcx.xml");

                            string info = string.Empty;
                            bool flag = ZzAnalyzeRespXml(xmldoc, out info);
                        }
                    }
                    else {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(outmsg);
                        xmldoc.Save(reqPath + "\\inv_web_get_etax_ycapply_output.xml");

                        string info = string.Empty;
                        bool flag = ZzAnalyzeRespXml(xmldoc, out info);
                        if (!flag) {
                            Framework.Plugin.Core.Util.MessageManager.ShowMsgBox(info);
                            if (File.Exists(reqPath + "\\ETAXQYLXcx.xml")) {
                                xmldoc = new XmlDocument();
                                xmldoc.Load(reqPath + "\\ETAXQYLXcx.xml");

                                info = string.Empty;
                                flag = ZzAnalyzeRespXml(xmldoc, out info);
                            }
                        }
                        else {
                            xmldoc.Save(reqPath + "\\ETAXQYLXcx.xml");
                        }
                        if (File.Exists(reqPath + "\\inv_web_get_etax_ycapply_output.xml")) {
                            File.Delete(reqPath + "\\inv_web_get_etax_ycapply_output.xml");
                        }
                    }
                }
                else {
                    if (File.Exists(reqPath + "\\ETAXQYLXcx.xml")) {
                        File.Delete(reqPath + "\\ETAXQYLXcx.xml");
                    }
                }

                // With no rows, confirm stays disabled from the start of this method and the
                // labels keep their previous text.
                if (dt != null && dt.Rows.Count > 0) {
                    // The combo is detached first, then bound again to dt, the same object it used
                    // before, with ValueMember and DisplayMember set before the source.
                    cmbSelectFP.DataSource = null;
                    cmbSelectFP.ValueMember = "VALUE";
                    cmbSelectFP.DisplayMember = "INFO";
                    cmbSelectFP.DataSource = dt;
                    // Selecting the first row fires the selection handler, which fills the code
                    // and start-number labels.
                    cmbSelectFP.SelectedIndex = 0;
                    btnConfirm.Enabled = true;

                    // 回显解析
                    bool hasdone = false;
                    List<string> donelist = null;
                    List<string> webapplylist = null;
                    // As at startup, any mismatch between card permissions and returned kinds
                    // shows INP-100106.
                    hasdone = MissingLogic(out donelist, out webapplylist);
                    if (hasdone) {
                        Framework.Plugin.Core.Util.MessageManager.ShowMsgBox("INP-100106");
                    }
                }
            } catch (Framework.Plugin.Core.BaseException ex) {
                // Errors anywhere, including a reply that is not valid XML, are logged and
                // reported. dt keeps whatever rows were added before the failure.
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            } catch (Exception ex) {
                log.Error(ex.Message);
                Framework.Plugin.Core.ExceptionHandler.HandleError(ex);
            }
        }
    }
}
