/*
 * Builds the list of successfully applied invoice volumes that can be revoked, and sends a
 * revocation request for the row the clerk selects. The constructor runs an unfiltered query and
 * keeps only volumes whose invoice-type group and apply status match. It reports through dataExist
 * whether anything was found. Double-clicking a row or pressing the revoke button asks for
 * confirmation. RevokeVolumeRequest then picks one of two XML request builders, endpoints and
 * response parsers by invoice-type group. On success the entry at the selected row's index is
 * removed from volumeList and the grid is rebound, so volumeList and the grid rows must stay in
 * the same order.
 */
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Controller.WebApply;
using Alritec.Fwkp.Fplygl.Form.Abstract;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Invoices;
using InvoiceVolume.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Alritec.Fwkp.Fplygl.Form.WebApply
{
    /// <summary>
    /// 网上申领发票成功冲红界面
    /// </summary>
    public class WebApplySuccessRevoke : WebApplySuccessList
    {
        private log4net.ILog log;
        private String reqBodyFile;
        private String respBodyFile;
        /// <summary>
        /// When true, RevokeVolumeRequest saves the request and then the response to respBodyFile
        /// plus a .bak1 or .bak2 suffix. In the code shown it is only ever assigned false.
        /// </summary>
        private bool debug;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 初始化新实例
        /// </summary>
        public WebApplySuccessRevoke(out bool dataExist)
        {
            log = LogUtil.GetLogger<WebApplySuccessRevoke>();
            // Both file paths sit in the folder given by the InterfaceDocument setting.
            reqBodyFile = Path.Combine(PropertyUtil.GetValue("InterfaceDocument"), "ReqBody.xml");
            respBodyFile = Path.Combine(PropertyUtil.GetValue("InterfaceDocument"), "RespBody.xml");
            debug = false;
            components = null;
            // The controls and the double-click handler are set up before the list is queried and
            // bound below.
            this.InitializeComponents();

            // Adds the eligible volumes to the inherited volumeList without clearing it first.
            ShowListWithFilteredQuery();
            // With no eligible volume the form shows a notice, leaves the grid unbound and reports
            // dataExist = false.
            if (volumeList.Count <= 0)
            {
                MessageManager.ShowMsgBox("无成功发票可以冲红！");
                dataExist = false;
                return;
            }
            BindData(volumeList);
            dataExist = true;
        }
        /// <summary>
        /// 显示路径符合条件的票种列表
        /// </summary>
        protected override void ShowListWithFilteredQuery()
        {
            //向下查询条件设置为“查询全部”
            WebApplyStatusQueryCondition queryCondition = new WebApplyStatusQueryCondition();
            // These four assignments repeat the defaults that the WebApplyStatusQueryCondition
            // constructor already sets.
            queryCondition.startTime = string.Empty;
            queryCondition.endTime = string.Empty;
            queryCondition.invType = string.Empty;
            queryCondition.status = string.Empty;
            //查询符合查询条件的向下查询的领购票种
            List<WebApplyVolumeSetInfo> infoList = new List<WebApplyVolumeSetInfo>();
            // QueryController writes its results into infoList, which is why the empty list is
            // created before the call.
            QueryConfirmCommon.QueryController(queryCondition, infoList, false);
            //遍历查询到的企业票种
            List<string> list_51 = new List<string>();
            List<string> list_02 = new List<string>();
            list_51.Add("51");
            list_02.Add("02");
            foreach (WebApplyVolumeSetInfo weInfo in infoList)
            {
                //设置票种
                String invTypeCode = InvoiceHelper.GetInvTypeLabel(weInfo.invType);
                // A volume whose type label belongs to neither group is never added to volumeList.
                if (WebAddressHelper.IsFirstGroupType(invTypeCode))
                {//如果是增值税专用发票            
                    if (list_51.IndexOf(weInfo.applyStatus) == -1)
                    {//通过网上申领确认发票并成功
                        continue;
                    }
                    //添加到冲红列表中
                    volumeList.Add(weInfo);
                }
                else if (WebAddressHelper.IsSecondGroupType(invTypeCode))
                {//如果是增值税普通发票
                    if (list_02.IndexOf(weInfo.applyStatus) == -1)
                    {//通过网上申领确认发票并成功
                        continue;
                    }
                    //添加到冲红列表中
                    volumeList.Add(weInfo);
                }
            }
        }
        /// <summary>
        /// 处理“冲红”事件
        /// </summary>
        protected override void tool_Revoke_Click(object sender, EventArgs e)
        {
            // With no selection a message is shown. Otherwise the double-click handler does the
            // work; it never reads its sender or event arguments, so passing null is harmless.
            if (this.csdg_StatusVolume.SelectedRows.Count <= 0)
            {
                MessageManager.ShowMsgBox("FPYYGL_GUANLI_CHOOSE_GOUSHOU_INFO", new String[] { "请在列表中选中要冲红的行！" });
            }
            else
            {
                dataGridView_StatusList_MouseDoubleClick(null, null);
            }
        }
        /// <summary>
        /// 双击数据表格，冲红选中的申领记录
        /// </summary>
        private void dataGridView_StatusList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Checks the selection itself because it is also attached directly to the grid's
            // MouseDoubleClick.
            if (this.csdg_StatusVolume.SelectedRows.Count <= 0)
            {
                return;
            }
            //冲红按钮
            DataGridViewRow dr = this.csdg_StatusVolume.SelectedRows[0];
            // Only the first selected row is revoked. The BDH, qshm and fpzs cells become the
            // code, number and count arguments of RevokeVolumeRequest. Each cell must hold a
            // value, since ToString is called on it directly.
            String BDH = dr.Cells["BDH"].Value.ToString();
            String qshm = dr.Cells["qshm"].Value.ToString();
            String fpzs = dr.Cells["fpzs"].Value.ToString();
            // The type label, not the raw cell value, decides which request format and endpoint
            // are used.
            String invType = InvoiceHelper.GetInvTypeLabel(dr.Cells["invType"].Value.ToString());
            //询问是否确认冲红？
            if (DialogResult.Yes != MessageManager.ShowMsgBox("确定要将该电子发票作废冲红吗？"))
            {
                return;
            }
            //票源申领冲红
            Boolean ret = RevokeVolumeRequest(invType, BDH, qshm, fpzs);
            // RevokeVolumeRequest has already shown any error to the user, so a false result needs
            // nothing more here.
            if (ret)
            {
                // After the message, the selected row's index is used as the volumeList index for
                // removal. This relies on the grid listing volumes in volumeList order. Rebinding
                // then shows the shortened list.
                MessageManager.ShowMsgBox("网上申领发票冲红成功！");
                //从列表中移除成功冲红的记录
                volumeList.RemoveAt(((System.Windows.Forms.DataGridView)this.csdg_StatusVolume).SelectedRows[0].Index);
                //刷新数据表格
                BindData(volumeList);
            }
        }
        /// <summary>
        /// 构造冲红申领Request请求消息(专票)
        /// </summary>
        private XmlDocument HandleRevokeReqBody1(String strInvCode, String strInvNum, String strTotalNum) {
            // Produces business/body holding NSRSBH (taken from the tax card), KJ_FPZL_DM, KJ_FPHM
            // and PH, in that order. For this group they carry the selected row's BDH, qshm and
            // fpzs values.
            XmlDocument document = new XmlDocument();
            //构造XML报文
            XmlDeclaration xmldecl = document.CreateXmlDeclaration("1.0", "UTF-8", null);
            document.PreserveWhitespace = false;
            document.AppendChild(xmldecl);
            XmlElement nodeRoot = document.CreateElement("business");
            document.AppendChild(nodeRoot);
            //添加xml的包体到包根
            XmlElement nodeBody = document.CreateElement("body");
            nodeRoot.AppendChild(nodeBody);
            {
                //添加xml的纳税人识别号到包体body
                XmlElement nodeSHXYDM = document.CreateElement("NSRSBH");
                nodeSHXYDM.InnerText = this.TaxCardInstance.TaxCode;
                nodeBody.AppendChild(nodeSHXYDM);

                XmlElement nodeKJ_FPZL_DM = document.CreateElement("KJ_FPZL_DM");
                nodeKJ_FPZL_DM.InnerText = strInvCode;
                nodeBody.AppendChild(nodeKJ_FPZL_DM);

                XmlElement nodeKJ_FPHM = document.CreateElement("KJ_FPHM");
                nodeKJ_FPHM.InnerText = strInvNum;
                nodeBody.AppendChild(nodeKJ_FPHM);

                XmlElement nodePH = document.CreateElement("PH");
                nodePH.InnerText = strTotalNum;
                nodeBody.AppendChild(nodePH);
            }
            // With PreserveWhitespace true on return, a debug Save writes the document without
            // added indentation. InnerXml, which is the text actually sent, has no whitespace
            // either way.
            document.PreserveWhitespace = true;
            return document;
        }
        /// <summary>
        /// 构造冲红申领Request请求消息(普票)
        /// </summary>
        private XmlDocument HandleRevokeReqBody2(String strInvNum)
        {
            // Only NSRSBH and FP_DM are sent, inside a root whose class attribute repeats the root
            // element name and whose method attribute is FP_CP. RevokeVolumeRequest passes the
            // row's BDH value as strInvNum.
            XmlDocument document = new XmlDocument();
            //构造XML报文
            XmlDeclaration xmldecl = document.CreateXmlDeclaration("1.0", "UTF-8", null);
            document.PreserveWhitespace = false;
            document.AppendChild(xmldecl);
            XmlElement nodeRoot = document.CreateElement("REQUEST_COMMON_FPKJ_FP_CHUAN_PIAO");
            nodeRoot.SetAttribute("class", "REQUEST_COMMON_FPKJ_FP_CHUAN_PIAO");
            nodeRoot.SetAttribute("method", "FP_CP");
            document.AppendChild(nodeRoot);
            //添加xml的包体到包根
            {
                //添加xml的节点到包体body
                XmlElement nodeFPLQSQXX = document.CreateElement("COMMON_FPKJ_FP_CHUAN_PIAO");
                nodeRoot.AppendChild(nodeFPLQSQXX);
                {
                    //添加xml的纳税人识别号到包体body.FPLQSQXX
                    XmlElement nodeSHXYDM = document.CreateElement("NSRSBH");
                    nodeSHXYDM.InnerText = this.TaxCardInstance.TaxCode;
                    nodeFPLQSQXX.AppendChild(nodeSHXYDM);
                    XmlElement nodeLPSL = document.CreateElement("FP_DM");
                    nodeLPSL.InnerText = strInvNum;
                    nodeFPLQSQXX.AppendChild(nodeLPSL);
                }
            }
            document.PreserveWhitespace = true;
            return document;
        }
        /// <summary>
        /// 处理冲红返回消息(专票)
        /// </summary>
        private bool revokeMessageRespParse1(XmlDocument document, out String msg) {
            //获取报体中的状态码以及结果信息
            XmlNode statusCodeNode = document.SelectSingleNode("business/body/RETURN_COMMON_FPKJ_FPCH_RESULT/RETURNCODE");
            // Any RETURNCODE other than "0000" is a failure, and its RETURNMSG text becomes msg.
            // Both nodes must be present: SelectSingleNode returns null for a missing path, and
            // reading InnerText on null throws.
            XmlNode resultMsgNode = document.SelectSingleNode("business/body/RETURN_COMMON_FPKJ_FPCH_RESULT/RETURNMSG");
            if (!statusCodeNode.InnerText.Equals("0000"))
            {
                msg = resultMsgNode.InnerText;
                return false;
            }
            else
            {
                msg = String.Empty;
                return true;
            }
        }
        /// <summary>
        /// 处理冲红返回消息(普票)
        /// </summary>
        private bool revokeMessageRespParse2(XmlDocument document, out String msg)
        {
            //获取报体中的状态码以及结果信息
            XmlNode statusCodeNode = document.SelectSingleNode("RESPONSE_COMMON_FPKJ_FP_CHUAN_PIAO/summary/status");
            // Success here means a summary/status of "S". Otherwise the root-level returncode text
            // becomes msg and is what the user sees.
            XmlNode resultMsgNode = document.SelectSingleNode("RESPONSE_COMMON_FPKJ_FP_CHUAN_PIAO/returncode");
            if (!statusCodeNode.InnerText.Equals("S"))
            {
                msg = resultMsgNode.InnerText;
                return false;
            }
            else
            {
                msg = String.Empty;
                return true;
            }
        }
        /// <summary>
        /// 网上申请发票冲红请求
        /// </summary>
        private bool RevokeVolumeRequest(String invType, String strInvCode, String strInvNum, String strTotalNum)
        {
            // Each group has its own request builder, endpoint, debug suffix and parser. A type in
            // neither group is refused with a message before anything is sent.
            if (WebAddressHelper.IsFirstGroupType(invType))
            {
                XmlDocument reqDoc = HandleRevokeReqBody1(strInvCode, strInvNum, strTotalNum);
                if (debug)
                {
                    reqDoc.Save(respBodyFile + ".bak1");                    
                }
                int nRet = 0;
                // errMsg is passed by ref and carries both outcomes: the error text when SendMsg
                // returns non-zero, or the response XML when it returns 0, which is parsed below.
                String errMsg = String.Empty;
                //这里需要发送短连接npt，然获取返回的代码和表体
                nRet = HttpsSender.SendMsg("/WebRpc/NPT/FPZF/action", reqDoc.InnerXml, ref errMsg);
                // Any non-zero code counts as failure; only 0 means a response body is available.
                if (0 != nRet)
                {
                    //网上申请发票发送失败
                    MessageManager.ShowMsgBox(errMsg);
                    return false;
                }
                else
                {
                    //创建对响应报文的解析构造XmlDocument对象
                    XmlDocument respDoc = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities named in
                    // the response. It throws XmlException if the body is not well-formed XML.
                    respDoc.XmlResolver = null;
                    respDoc.LoadXml(errMsg);
                    if (debug)
                    {
                        respDoc.Save(respBodyFile + ".bak1");
                    }
                    //获取报体的状态码和结果信息
                    String msg = String.Empty;
                    // A parsed failure is shown to the user and reported as false, so the caller
                    // only needs the bool.
                    bool bRet = this.revokeMessageRespParse1(respDoc, out msg);
                    if (!bRet)
                    {
                        //显示错误信息
                        MessageManager.ShowMsgBox(msg);
                        return false;
                    }
                    return true;
                }
            }
            else if (WebAddressHelper.IsSecondGroupType(invType))
            {
                // Only the row's BDH value reaches the request; the invoice number and count are
                // not used for this group.
                XmlDocument reqDoc = HandleRevokeReqBody2(strInvCode);
                if (debug)
                {
                    reqDoc.Save(respBodyFile + ".bak2");
                }
                int nRet = 0;
                // Same exchange as the first group, but against the NPR endpoint, with the
                // response read by the second parser.
                String errMsg = String.Empty;
                //这里需要发送短连接npt，然获取返回的代码和表体
                nRet = HttpsSender.SendMsg("/WebRpc/NPR/FPZF/action", reqDoc.InnerXml, ref errMsg);
                if (0 != nRet)
                {
                    //网上申请发票发送失败
                    MessageManager.ShowMsgBox(errMsg);
                    return false;
                }
                else
                {
                    //创建对响应报文的解析构造XmlDocument对象
                    XmlDocument respDoc = new XmlDocument();
                    respDoc.XmlResolver = null;
                    respDoc.LoadXml(errMsg);                   
                    if (debug)
                    {
                        respDoc.Save(respBodyFile + ".bak2");
                    }
                    //获取报体的状态码和结果信息
                    String msg = String.Empty;
                    bool bRet = this.revokeMessageRespParse2(respDoc, out msg);
                    if (!bRet)
                    {
                        //显示错误信息
                        MessageManager.ShowMsgBox(msg);
                        return false;
                    }
                    return true;
                }
            }
            else
            {
                MessageManager.ShowMsgBox("只支持冲红增值税专用发票和增值税普通发票！");
                return false;
            }            
        }
        /// <summary>
        /// 资源释放
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is created in InitializeComponent and is released only on an explicit
            // Dispose, before the base form frees its own resources.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// 初始化组件的属性、控件大小、位置
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "网上申领状态列表";
            this.tool_Revoke.Visible = true;
            ((System.Windows.Forms.Control)this.csdg_StatusVolume).MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.dataGridView_StatusList_MouseDoubleClick);

        }
        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponents()
        {
            // InitializeComponent creates components, sets the title, shows the inherited
            // tool_Revoke button and attaches the double-click handler. It is called once, from
            // the constructor.
            InitializeComponent();
        }
    }
}
