/*
 * The medium allocation window: the card's volumes in the shared stock list; the Choose button or
 * a double-click hands the current row's cells (index, type name, type code, region, start,
 * count, purchase date, number bought) to MediumAllocateInput, and the list is queried again when
 * that dialog closes with OK.
 */
using System;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Form.Abstract;
using log4net;

namespace Alritec.Fwkp.Fplygl.Form.Medium
{
    public class MediumAllocate : StockList
    {
        private readonly ILog logger = LogUtil.GetLogger<MediumAllocate>();

        public MediumAllocate()
        {
            Name = "MediumAllocate";
            strDaYinTitle = "发票分配";
            tool_Choose.Text = "分配";
            tool_Choose.Visible = true;
            tool_Choose.Click += new EventHandler(Allocate_Click);
            csdg_Stock.DoubleClick += new EventHandler(Allocate_Click);
        }

        private void Allocate_Click(object sender, EventArgs e)
        {
            try
            {
                DataGridViewRow row = csdg_Stock.CurrentRow;
                if (row == null)
                {
                    MessageManager.ShowMsgBox("请先选择发票");
                    return;
                }
                SelectedItems.Clear();
                foreach (string column in new[] { "SelectedAttr", "InvType", "InvCode", "InvArea", "StartNo", "Counts", "BuyDate", "BuyNumber" })
                {
                    SelectedItems.Add(row.Cells[column].Value.ToString());
                }
                MediumAllocateInput input = new MediumAllocateInput(SelectedItems);
                if (DialogResult.OK == input.ShowDialog())
                {
                    QueryIndexChanged(null, null);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                ExceptionHandler.HandleError(ex);
            }
        }
    }
}
