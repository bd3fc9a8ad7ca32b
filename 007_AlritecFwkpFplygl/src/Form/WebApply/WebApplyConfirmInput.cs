/*
 * Collects detail rows of begin number, end number and count in a grid, then on save commits the
 * pending cell edit and checks that every row is complete. It builds a business XML request,
 * declared as GBK, whose shape depends on the application type. The request goes over HTTPS to one
 * of two service endpoints. A nonzero send status or a failing return code in the reply is shown
 * to the user and leaves the form open. On acceptance the dialog closes with Yes; a type in
 * neither group closes it with No and nothing is sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using System.IO;
using System.Xml;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core.Https;
using Invoices;

namespace Alritec.Fwkp.Fplygl.Form.WebApply
{
    public partial class WebApplyConfirmInput : DockForm
    {
        /// <summary>
        /// Folder under the configured tax file directory where copies of the request and reply XML
        /// are written when logging is on.
        /// </summary>
        private string sPath;
        /// <summary>
        /// Gates every Save of request and reply XML in btnSave_Click; only the constructor assigns
        /// it.
        /// </summary>
        private bool bIsWantSaveLog;
        /// <summary>
        /// Application id, copied into the applyId element of both request shapes.
        /// </summary>
        private string strSlxh;
        /// <summary>
        /// Application type; it picks the request group in btnSave_Click and, for types 04, 05 and
        /// 13, raises the BeginNum typing limit from 10 to 12 digits.
        /// </summary>
        private string strType;

        public WebApplyConfirmInput(string slxh, string type)
        {
            //此段代码只有测试使用
            this.sPath = Path.Combine(PropertyUtil.GetValue("SystemTaxFileDir"), "LogXml\\");
            this.bIsWantSaveLog = false;

            strSlxh = "";
            strType = "";
            // initControls must run before the row below is added, because the grid is only
            // fetched from the layout loader there.
            initControls();
            strType = type;
            strSlxh = slxh;
            //相当于点击了新增行的按钮
            this.btnNewLine_Click(null, null);
        }

        /// <summary>
        /// Appends an empty row; its cells stay null until typed into, and checkInput reports null
        /// cells as missing.
        /// </summary>
        private void btnNewLine_Click(object sender, EventArgs e)
        {
            dataGridView.Rows.Add();
        }

        private void btnDeleteLine_Click(object sender, EventArgs e)
        {
            // Keeps at least one row: with only one left, a message is shown instead of removing
            // it.
            if (dataGridView.Rows.Count > 1)
            {
                dataGridView.Rows.RemoveAt(dataGridView.CurrentRow.Index);
            }
            else
            {
                MessageManager.ShowMsgBox("INP-251218");
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Moving the current cell commits any value still being edited before validation reads
            // the cells. If the editor is already at row 0 column 0, the first assignment changes
            // nothing, so the second one forces the commit. With no selected row, nothing is
            // saved.
            if (dataGridView.SelectedRows.Count > 0)
            {
                dataGridView.CurrentCell = dataGridView.Rows[0].Cells[0];
                dataGridView.CurrentCell = dataGridView.Rows[0].Cells[1];
            }
            else
            {
                MessageManager.ShowMsgBox("INP-251217", new string[] { "明细数据" });
                return;
            }
            //首先做验证
            int iHcrsValue;
            // checkInput returns true when a row is incomplete, so the branch below runs only when
            // every row has all three values.
            string strName;
            //如果验证全部通过
            if (!checkInput(out iHcrsValue, out strName))
            {
                //生成一个申请类型的xml
                XmlDocument outXmlNoSum = null;
                // Stays false unless a group branch gets an accepted reply, so a type in neither
                // group ends with DialogResult.No.
                bool isSigned = false;
                if (WebAddressHelper.IsFirstGroupType(strType))
                {
                    outXmlNoSum = createMachineXmlNoSum();
                    if (bIsWantSaveLog)
                    {
                        outXmlNoSum.Save(this.sPath + "AcceptMachine.xml");
                    }
                    int _status = 0;
                    string _value = string.Empty;
                    //进行https通讯
                    _status = HttpsSender.SendMsg("FPKJXT.InvoiceSVR/AcceptMachine.do", outXmlNoSum.InnerXml, ref _value);
                    // A nonzero status means _value holds error text rather than reply XML, so it
                    // is shown as is.
                    if (0 != _status)
                    {
                        MessageManager.ShowMsgBox(_value);
                        return;
                    }
                    //将接收到的xml生成SaveXml
                    XmlDocument xmlSecond = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities named in
                    // the reply.
                    xmlSecond.XmlResolver = null;
                    xmlSecond.LoadXml(_value);
                    if (bIsWantSaveLog)
                    {
                        xmlSecond.Save(this.sPath + "AcceptRStateMachine.xml");
                    }
                    //验证反回的xml文件当applyReturnCode==106时成功
                    string msg = string.Empty;
                    bool isSuccess = isReturnXmlSuccess(xmlSecond, out msg);
                    isSigned = isSuccess;
                    if (!isSuccess)
                    {
                        MessageManager.ShowMsgBox(msg);
                        return;
                    }
                }
                else if (WebAddressHelper.IsSecondGroupType(strType))
                {
                    // This group's request reuses the three grid columns as invoice code, start
                    // number and end number; see createactiveSum.
                    outXmlNoSum = createactiveSum();
                    if (bIsWantSaveLog)
                    {
                        outXmlNoSum.Save(this.sPath + "AcceptSoftCertificate.xml");
                    }
                    int _status = 0;
                    string _value = string.Empty;
                    //进行https通讯
                    _status = HttpsSender.SendMsg("FPKJXT.InvoiceSVR/AcceptNet.do", outXmlNoSum.InnerXml, ref _value);
                    if (0 != _status)
                    {
                        MessageManager.ShowMsgBox(_value);
                        return;
                    }
                    //将接收到的xml生成SaveXml
                    XmlDocument xmlSecond = new XmlDocument();
                    xmlSecond.XmlResolver = null;
                    xmlSecond.LoadXml(_value);
                    if (bIsWantSaveLog)
                    {
                        xmlSecond.Save(this.sPath + "AcceptRStateSoftCertificate.xml");
                    }
                    string msg = string.Empty;
                    // For this group, success is a returncode of 000000 under
                    // business/head/return, a different place and code than the first group uses.
                    bool isSuccess = isReturnUkeyXmlSuccess(xmlSecond, out msg);
                    isSigned = isSuccess;
                    if (!isSuccess)
                    {
                        MessageManager.ShowMsgBox(msg);
                        return;
                    }
                }
                // Reached only after an accepted reply, or with no request sent when the type is
                // in neither group.
                if (isSigned)
                {
                    this.DialogResult = DialogResult.Yes;
                }
                else
                {
                    this.DialogResult = DialogResult.No;
                }
                this.Close();
            }
            else
            {
                // Names the first incomplete row, counted from 1, and the labels of its missing
                // columns.
                MessageManager.ShowMsgBox("INP-251219", new string[] { iHcrsValue.ToString(), strName });
            }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns true on error, not on success. It scans rows in order and stops at the first row
        /// with any null cell; hcrsValue gets that row's 1-based index and name gets the
        /// comma-joined labels of its empty cells. Example: if row 2 lacks EndNum and Count, the
        /// result is true, 2 and "结束号码,份数". When all rows are filled, the outputs stay 0 and empty.
        /// </summary>
        private bool checkInput(out int hcrsValue, out string name)
        {
            hcrsValue = 0;
            name = string.Empty;
            bool bIsErr = false;
            //消息栏里面显示的错误信息
            List<string> errMsg = new List<string>();
            for (int i = 0; i < dataGridView.Rows.Count; i++)
            {
                DataGridViewRow dr = dataGridView.Rows[i];
                //是否填全了，如果有没有填的项跳出循环
                if (dr.Cells["BeginNum"].Value == null || dr.Cells["EndNum"].Value == null
                    || dr.Cells["Count"].Value == null)
                {
                    hcrsValue = i + 1;
                    bIsErr = true;
                    if (dr.Cells["BeginNum"].Value == null)
                    {
                        errMsg.Add("开始号码");
                    }
                    if (dr.Cells["EndNum"].Value == null)
                    {
                        errMsg.Add("结束号码");
                    }
                    if (dr.Cells["Count"].Value == null)
                    {
                        errMsg.Add("份数");
                    }
                    name = string.Join(",", errMsg.ToArray());
                    break;
                }
            }
            return bIsErr;
        }

        //正常的机读发票的申请
        private XmlDocument createMachineXmlNoSum()
        {
            //声明一个xmldoc
            XmlDocument xmlDoc = new XmlDocument();
            //使用CreateXmlDeclaration()方法创建XmlDeclaration对象
            XmlDeclaration xmldecl;
            // Builds business/body with the taxpayer code from TaxCardInstance, the applyId, and
            // one yefpJson per grid row holding the three cell values verbatim. It calls ToString
            // on every cell, so checkInput must have passed first.
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
            xmlDoc.PreserveWhitespace = false;
            xmlDoc.AppendChild(xmldecl);
            /////申请填开机读发票结构/////
            XmlElement root = xmlDoc.CreateElement("business");
            xmlDoc.AppendChild(root);
            XmlElement body = xmlDoc.CreateElement("body");
            root.AppendChild(body);
            XmlElement nsrsbh = xmlDoc.CreateElement("nsrsbh");
            nsrsbh.InnerText = TaxCardInstance.TaxCode;
            body.AppendChild(nsrsbh);
            XmlElement slxh = xmlDoc.CreateElement("applyId");
            slxh.InnerText = this.strSlxh;
            body.AppendChild(slxh);

            foreach (DataGridViewRow dr in dataGridView.Rows)
            {
                XmlElement yefpJson = xmlDoc.CreateElement("yefpJson");
                body.AppendChild(yefpJson);
                XmlElement beginNum = xmlDoc.CreateElement("BeginNum");
                beginNum.InnerText = dr.Cells["BeginNum"].Value.ToString();
                yefpJson.AppendChild(beginNum);
                XmlElement endNum = xmlDoc.CreateElement("EndNum");
                endNum.InnerText = dr.Cells["EndNum"].Value.ToString();
                yefpJson.AppendChild(endNum);
                XmlElement count = xmlDoc.CreateElement("Count");
                count.InnerText = dr.Cells["Count"].Value.ToString();
                yefpJson.AppendChild(count);
            }
            // Turning whitespace preservation on after building makes a logging Save write the
            // nodes without added indentation; InnerXml, which is what gets sent, is the same
            // either way.
            xmlDoc.PreserveWhitespace = true;
            return xmlDoc;
        }

        //Ukey的申请
        private XmlDocument createactiveSum()
        {
            //声明一个xmldoc
            XmlDocument xmlDoc = new XmlDocument();
            //使用CreateXmlDeclaration()方法创建XmlDeclaration对象
            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GBK", null);
            xmlDoc.PreserveWhitespace = false;
            xmlDoc.AppendChild(xmldecl);
            /////填开发票入/////
            XmlElement root = xmlDoc.CreateElement("business");
            // Unlike the first request, this root carries comment and id attributes.
            root.SetAttribute("comment", "领用发票");
            root.SetAttribute("id", "10118");
            xmlDoc.AppendChild(root);
            XmlElement body = xmlDoc.CreateElement("body");
            root.AppendChild(body);

            XmlElement nsrsbh = xmlDoc.CreateElement("nsrsbh");
            nsrsbh.InnerText = TaxCardInstance.TaxCode;
            body.AppendChild(nsrsbh);
            XmlElement slxh = xmlDoc.CreateElement("applyId");
            slxh.InnerText = this.strSlxh;
            body.AppendChild(slxh);

            foreach (DataGridViewRow dr in dataGridView.Rows)
            {
                XmlElement yefpJson = xmlDoc.CreateElement("yefpJson");
                body.AppendChild(yefpJson);
                //发票代码
                XmlElement fpdm = xmlDoc.CreateElement("fpdm");
                // The BeginNum column is sent as the invoice code, EndNum as the start number and
                // Count as the end number.
                fpdm.InnerText = dr.Cells["BeginNum"].Value.ToString();
                yefpJson.AppendChild(fpdm);
                int iBeginNum = Convert.ToInt32(dr.Cells["EndNum"].Value);
                //发票起号
                XmlElement qfpqh = xmlDoc.CreateElement("qfpqh");
                qfpqh.InnerText = dr.Cells["EndNum"].Value.ToString();
                yefpJson.AppendChild(qfpqh);
                int iEndNum = Convert.ToInt32(dr.Cells["Count"].Value);
                //发票止号
                XmlElement zfpqh = xmlDoc.CreateElement("zfpqh");
                zfpqh.InnerText = dr.Cells["Count"].Value.ToString();
                yefpJson.AppendChild(zfpqh);
                //发票份数
                XmlElement sfpfs = xmlDoc.CreateElement("sfpfs");
                // The copy count is end minus start plus one, taken from the Count and EndNum
                // cells: EndNum 1001 and Count 1050 give 50. Typed entry in these columns is
                // capped at eight digits, which keeps Convert.ToInt32 in range.
                sfpfs.InnerText = (iEndNum - iBeginNum + 1).ToString();
                yefpJson.AppendChild(sfpfs);
            }
            xmlDoc.PreserveWhitespace = true;
            return xmlDoc;
        }

        private bool isReturnXmlSuccess(XmlDocument xmlSecond, out string msg)
        {
            // The paths are relative to the document node, so the reply's root element must be
            // named business.
            XmlNode applyReturnCode = xmlSecond.SelectSingleNode("business/body/applyReturnCode");
            XmlNode applyReturnMsg = xmlSecond.SelectSingleNode("business/body/applyReturnMsg");
            // The comparison is exact, so any other text, including surrounding whitespace, counts
            // as a failure.
            if (!applyReturnCode.InnerText.Equals("106"))
            {
                msg = applyReturnMsg.InnerText;
                return false;
            }
            else
            {
                msg = string.Empty;
                return true;
            }
        }

        private bool isReturnUkeyXmlSuccess(XmlDocument xmlSecond, out string msg)
        {
            XmlNode applyReturnCode = xmlSecond.SelectSingleNode("business/head/return/returncode");
            XmlNode applyReturnMsg = xmlSecond.SelectSingleNode("business/head/return/returnmsg");
            // As with the first group, only the exact text 000000 counts as success, and returnmsg
            // is read only for display.
            if (!applyReturnCode.InnerText.Equals("000000"))
            {
                msg = applyReturnMsg.InnerText;
                return false;
            }
            else
            {
                msg = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// Forwards to the back and save handlers with null arguments, which neither handler reads.
        /// </summary>
        private void toolBack_Click(object e, EventArgs m)
        {
            btnBack_Click(null, null);
        }
        private void toolSave_Click(object e, EventArgs m)
        {
            btnSave_Click(null, null);
        }
    }
}
