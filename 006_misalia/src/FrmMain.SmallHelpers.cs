/*
 * Small helpers of the main form: the blank-text test used by the script-callable methods, the
 * output of the test button, and the stock query whose reply InitTaxCard hands back on success.
 */
using System;
using System.Windows.Forms;

namespace misalia
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// null、空串或全为空白时为真
        /// </summary>
        private bool isNull(string str)
        {
            return str == null || str.Trim().Length == 0;
        }

        /// <summary>
        /// 输出结果到文本框
        /// </summary>
        private void WriteOutput(RichTextBox richBox, string text)
        {
            richBox.Text = text;
        }

        /// <summary>
        /// 查询税控设备可开票的发票库存，返回设备应答
        /// </summary>
        private string QueryIssueResult()
        {
            return cardService.Fpkccx(ClsPublic.Global_Tax_Card.Nsrsbh, ClsPublic.Global_Tax_Card.Sbbh, ClsPublic.Global_Tax_Card.Sbmm, ClsPublic.Global_Tax_Card.Zsmm, "");
        }
    }
}
