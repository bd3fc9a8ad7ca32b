/*
 * Handles the red (negative) invoice workflow and the goods-line grid of a freight invoice form.
 * Choosing a red invoice opens a dialog, builds a reversing invoice from the chosen original
 * through Invoice.GetRedInvoice, and swaps it into the shared invoice field before reloading the
 * seller info and the grid. Grid edits, keystrokes and the floating goods-name combo all write
 * through the invoice's setters (SetSpmc, SetJe, DelSpxx) and then redraw the affected row or the
 * totals, so grid row indexes must stay aligned with invoice item indexes. The goods combos query
 * the GetGoodsInfo public service and copy the first two returned values into paired code and name
 * boxes. The tax-inclusive flag is kept on the invoice, and toggling it reloads every row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Util;

using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core;
using Alritec.Fwkp.CommonLibrary;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Fwkp.Fptk.CommonEle;
using Alritec.Framework.Dao;

using log4net;

using Alritec.Framework.Plugin.Core.Crypto;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class HYInvoiceForm : DockForm
    {
        #region 蓝字选择窗体的事件处理函数

        /// <summary>
        /// Returns false only when hm parses as an int, the lookup finds an invoice, and that
        /// invoice has a negative je or has zfbz set. An unparsable number or a missing invoice
        /// both pass as true; for example hm "00012345" is queried as 12345.
        /// </summary>
        private bool ValidateSelectedInvoice(InvoiceType2 fplx, string dm, string hm)
        {
            int _hm;

            if (int.TryParse(hm, out _hm))
            {
                InvoiceInfo fpxx = invoiceService.QueryInvoice(fplx, dm, _hm);

                if ((fpxx != null))
                {
                    // The amount check comes first, so an invoice that fails both checks only
                    // shows the amount message. A je string that is not numeric makes
                    // decimal.Parse throw here.
                    if (decimal.Parse(fpxx.je).CompareTo(decimal.Parse(Constants.STR_ZERO)) < 0)
                    {
                        MessageManager.ShowMsgBox("FPTK_HZFP_SRZT", new string[] { "" });
                        return false;
                    }
                    else if (fpxx.zfbz)
                    {
                        MessageManager.ShowMsgBox("FPTK_HZFP_ZFZT", new string[] { "" });
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The button is marked checked before the dialog opens. SelectRedInvoice then resets the
        /// form itself if the dialog is cancelled or the invoice is rejected.
        /// </summary>
        private void OnRedButtonClick(object sender, System.EventArgs e)
        {
            RedInvoiceButton.Checked = true;
            bool ret = SelectRedInvoice();
        }

        #endregion


        #region 全电红票整合

        private ContextMenuStrip redMenuStrip;


        /// <summary>
        /// The leave handler of goodsNameCombo is detached while the dialog or menu takes focus, so
        /// moving focus off the combo does not fire _SpmcBt_leave. The finally block reattaches it
        /// on every path, including when an exception is caught.
        /// </summary>
        private void cmbRdoFpkj_MouseDown(object sender, EventArgs e)
        {
            goodsNameCombo.Leave -= new System.EventHandler(_SpmcBt_leave);
            try
            {
         
                // When ISTLQY is set, clicking toggles the red state directly. Otherwise a popup
                // menu with the add, copy and delete items opens just below the button's left
                // edge.
                if (TaxCardInstance.QYLX.ISTLQY == true)
                {
                    ToggleRedState();
                }
                else
                {
                    if (redMenuStrip == null)
                    {
                        redMenuStrip = new ContextMenuStrip();
                        redMenuStrip.Items.AddRange(new ToolStripItem[] { AddItemMenu, CopyItemMenu, DeleteItemMenu });
                    }
                    redMenuStrip.Show(this, new Point(RedInvoiceButton.Bounds.X, RedInvoiceButton.Bounds.Bottom));
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            finally
            {
                goodsNameCombo.Leave += new System.EventHandler(_SpmcBt_leave);
            }
        }

        /// <summary>
        /// An unchecked button starts a red invoice selection. A checked button drops any pending
        /// auto import and prepares a normal invoice through PrepareNewInvoice(false).
        /// </summary>
        private void ToggleRedState()
        {
            if (!RedInvoiceButton.Checked)
            {
                RedInvoiceButton.Checked = true;
                bool ret = SelectRedInvoice();//红字发票开具
            }
            else
            {
                isAutoImportPending = false;
                PrepareNewInvoice(false);
            }
        }

        /// <summary>
        /// Returns false only when ApplyRedInvoice rejects the chosen original. A cancelled dialog,
        /// a null invoice info and a caught exception all return true.
        /// </summary>
        private bool SelectRedInvoice()
        {
            // The flag is cleared before the dialog opens so a stale value cannot survive. It is
            // set again only when the original carries no bmbbbh.
            isAutoImportPending = false;
            RedInvoiceDialog hzfptk = new RedInvoiceDialog(InvoiceType2.HYFP);
            if (hzfptk.ShowDialog() == DialogResult.OK)
            {
                // A blank red form is prepared first, and ApplyRedInvoice then replaces the
                // invoice field with the reversing invoice. For that reason Bz, RedNum and the
                // blue code and number below are set on the new object.
                PrepareNewInvoice(true);
                InvoiceInfo fpxx = hzfptk.invoiceInfo;
                isAutoImportPending = false;
                try
                {
                    if (fpxx != null)
                    {
                        // A null or empty bmbbbh marks an auto import as pending. These two
                        // assignments go to the invoice prepared above, and ApplyRedInvoice later
                        // copies Bmbbbh from the rebuilt invoice onto its replacement.
                        if (fpxx.bmbbbh == null || fpxx.bmbbbh == "")
                        {
                            isAutoImportPending = true;
                            invoice.Bmbbbh = "";
                        }
                        else
                        {
                            invoice.Bmbbbh = fpxx.bmbbbh;
                        }
                        // invoiceAmount keeps the original's amount string; it becomes empty when
                        // the dialog returned no invoice info.
                        invoiceAmount = fpxx.je;
                        //判断是否验签
                        bool applied = ApplyRedInvoice(fpxx);
                        reset_fpxx();
                        if (!applied)
                        {
                            PrepareNewInvoice(false);
                            return false;
                        }

                    }
                    else
                    {
                        invoiceAmount = string.Empty;
                    }

                    // When ISTLQY is set, the notes are cleared. Otherwise the notes are built
                    // from the dialog's access code with HYXX_ZYFP_FORMAT, and the same code is
                    // stored as RedNum.
                    if (TaxCardInstance.QYLX.ISTLQY == true)
                    {
                        invoice.Bz = "";
                    }
                    else
                    {
                        invoice.Bz = NotesUtil.GetRedZyInvNotes(hzfptk.accessCode, Constants.HYXX_ZYFP_FORMAT);
                        invoice.RedNum = hzfptk.accessCode;
                    }
                    // The blue invoice code and number come from the dialog itself rather than
                    // from fpxx, so they are set even when fpxx was null.
                    invoice.BlueFpdm = hzfptk.invoiceCode;
                    invoice.BlueFphm = hzfptk.invoiceNumber;
                    RefreshForm();
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
            }
            else
            {
                PrepareNewInvoice(false);
            }
            return true;
        }

        /// <summary>
        /// 选择某个蓝字发票创建红字发票
        /// </summary>
        /// <param name="info"></param>
        private bool ApplyRedInvoice(InvoiceInfo info)
        {
            BusinessObject.Invoice.IsGfSqdFp_Static = false;
            byte[] keybyte = BusinessObject.Invoice.TypeByte;
            byte[] key = new byte[32];
            // Invoice.TypeByte must hold at least 48 bytes. Bytes 0–31 become the 32-byte AES key
            // and bytes 32–47 the 16-byte IV; a shorter array makes Array.Copy throw.
            Array.Copy(keybyte, 0, key, 0, 32);
            byte[] iv = new byte[16];
            Array.Copy(keybyte, 32, iv, 0, 16);
            // The plaintext is "HKOPERATOR:" followed by the local time in yyyyMMdd HH:mm:ss form,
            // encoded as UTF-16 (two bytes per character). The encrypted bytes are passed to the
            // Invoice constructor.
            byte[] enkpr = AES_Crypt.Encrypt(Encoding.Unicode.GetBytes("HKOPERATOR:" + System.DateTime.Now.ToString("yyyyMMdd HH:mm:ss")), key, iv);
            BusinessObject.Invoice oInv = new BusinessObject.Invoice(invoice.Hsjbz, info, enkpr, null);
            BusinessObject.Invoice oInvR = oInv.GetRedInvoice(invoice.Hsjbz);
            // Success needs both a non-null reversing invoice and a result code equal to the fixed
            // string "99999999". Any other code is shown with its Params, and the caller then
            // resets the form.
            if (oInvR == null || oInv.GetCode() != "99999999")
            {
                MessageManager.ShowMsgBox(oInv.GetCode(), oInv.Params);
                return false;
            }
            else
            {

                // From here on, every handler in the form reads and edits the red invoice. Its
                // code, number and date are taken from the form's labels, the issuer comes from
                // the logged-in user, and Fhr and Skr are copied from the original.
                invoice = oInvR;
                invoice.Bmbbbh = oInv.Bmbbbh;

                invoice.Fpdm = lblxslx.Text;
                invoice.Fphm = InvoiceNumberLabel.Text;
                invoice.Kprq = IssueDateLabel.Text;
                invoice.Kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;
                invoice.Fhr = info.fhr;
                invoice.Skr = info.skr;
                invoice.Gfmc = oInv.Gfmc;

                RefreshSellerInfo();
                // The grid is cleared explicitly when the red invoice has no goods lines.
                // LoadItemRows then fills the grid from the invoice.
                if (invoice.GetSpxxs().Count == 0)
                {
                    itemGrid.Rows.Clear();
                }
                LoadItemRows();
                if (itemGrid.Rows.Count > 0)
                {
                    // Selects the last column of the first row so the grid opens with a focused
                    // cell.
                    itemGrid.Rows[0].Cells[itemGrid.ColumnCount - 1].Selected = true;
                }
                // Hides the floating name combo, calls SetPageStatic(false) and locks the invoice
                // type, so the type cannot change once a red invoice is loaded.
                goodsNameCombo.Visible = false;
                SetPageStatic(false);
                InvoiceTypeCombo.Enabled = false;
                
                return true;
            }
        }

        #endregion


        #region 控制下拉列表
        private void OnModeToggleClick(object sender, EventArgs e)
        {
            SetModeHsjbz(ModeToggleButton.Checked);
        }

        /// <summary>
        /// Stores the flag on the invoice and rewrites the ColumnSL header, then reloads all rows
        /// in the new mode. Finally it syncs the toggle's Checked state and icon, so a programmatic
        /// call leaves the button consistent.
        /// </summary>
        private void SetModeHsjbz(bool hsjbz)
        {
            invoice.Hsjbz = hsjbz;
            string suffix = hsjbz ? "" : "";
            if (itemGrid.Columns["ColumnSL"] != null)
            {
                DataGridViewColumn column = itemGrid.Columns["ColumnSL"];
                string headerText = itemGrid.Columns["ColumnSL"].HeaderText;
                // The header keeps only the text before its first '(' and then adds the suffix, so
                // "Amount(x)" becomes "Amount". Split always yields element 0, so a header without
                // '(' is kept whole.
                column.HeaderText = headerText.Split(new char[] { '(' })[0] + suffix;
            }
            // The mode is written to PropertyUtil only while closeConfirmed is false.
            if (!closeConfirmed)
            {
                PropertyUtil.SetValue("", hsjbz ? "" : "");
            }
            LoadItemRows();
            ModeToggleButton.Checked = hsjbz;
            if (hsjbz)
            {
                ModeToggleButton.Image = Properties.Resources.ImageResource12();
            }
            else
            {
                ModeToggleButton.Image = Properties.Resources.ImageResource18();
            }
        }

        /// <summary>
        /// Reads KEY_SPSM and KEY_SPMC from the combo's SelectDict and passes them to FillComboPair
        /// as a code-and-name pair. A missing key throws KeyNotFoundException.
        /// </summary>
        private void OnComboDropDownOpened(object sender, EventArgs e)
        {
            AlritecMultiCombox omb = sender as AlritecMultiCombox;

            if (omb != null)
            {
                Dictionary<string, string> name = omb.SelectDict;
                FillComboPair(sender, new object[] { name["KEY_SPSM"], name["KEY_SPMC"] });
            }
        }
        #endregion

        #region 联动下拉列表事件函数

        /// <summary>
        /// Queries with the combo's current text. DataSource is replaced only when a table comes
        /// back, so a failed query keeps the previous list.
        /// </summary>
        private void OnComboSearch(object sender, EventArgs e)
        {
            string val = "";
            AlritecMultiCombox omb = sender as AlritecMultiCombox;

            if (omb != null)
            {
                val = omb.Text;

                //通过该输入获取返回的数据源
                DataTable o = QueryComboData(val);

                if (o != null)
                    omb.DataSource = o;
            }
        }

        /// <summary>
        /// 根据传入的查询条件调用接口查询相关联的数据
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private DataTable QueryComboData(string val)
        {
            // The arguments are the search text, 20 and "FPTK". The first returned element is read
            // as a DataTable, and the as cast yields null if it is anything else.
            object[] ret = ServiceFactory.InvokePubService("GetGoodsInfo", new object[] { val, 20, "FPTK" });

            if (ret != null && ret.Length > 0)
                return ret[0] as DataTable;
            else
                return null;
        }

        /// <summary>
        /// The cast throws if the sender is not a AlritecMultiCombox. The same service is called
        /// with 0 instead of 20, and the whole result array goes to FillComboPair, which reads
        /// ret[0] and ret[1].
        /// </summary>
        private void OnComboDataRequested(object sender, EventArgs e)
        {
            AlritecMultiCombox omb = (AlritecMultiCombox)sender;

            try
            {
                //根据改变后的选项查找对应与之关联的数据
                object[] ret = ServiceFactory.InvokePubService("GetGoodsInfo", new object[] { omb.Text, 0, "FPTK" });
                FillComboPair(sender, ret);
            }
            catch (Exception er)
            {
                log.Error(er);
            }
        }

        /// <summary>
        /// 选择商品名称或编码触发相应的联动方法
        /// </summary>
        private void FillComboPair(object sender, object[] objs)
        {
            // At least two values are required; a null element makes ToString throw. The first
            // value goes to the code box and the second to the name box.
            if ((objs != null) && (objs.Length >= 2))
            {
                string val1 = objs[0].ToString();
                string val2 = objs[1].ToString();

                // The sender's Name picks the target pair: Spmc names fill the primary pair, Spbm
                // names the secondary pair and Spjc names the tertiary pair. Any other name is
                // ignored.
                string mcCmbName = ((AlritecMultiCombox)sender).Name;

                if (mcCmbName == "cmboxSpmc" || mcCmbName == "cmboxSpmc2")
                {
                    //给当前编辑区域的商品名称和编码进行赋值
                    PrimaryCodeCombo.Text = val1;
                    PrimaryNameCombo.Text = val2;
                }
                else if (mcCmbName == "cmboxSpbm" || mcCmbName == "cmboxSpbm2")
                {
                    //给当前编辑区域的商品名称和编码进行赋值
                    SecondaryCodeCombo.Text = val1;
                    SecondaryNameCombo.Text = val2;
                }
                else if (mcCmbName == "cmboxSpjc" || mcCmbName == "cmboxSpjc2")
                {
                    TertiaryCodeCombo.Text = val1;
                    TertiaryNameCombo.Text = val2;
                }
            }
        }

        /// <summary>
        /// The insertion point is the first selected row, or the current cell's row when it is not
        /// the last row; otherwise -1 is passed to AddOrInsertItem. The current cell then moves to
        /// column 0 of that row, even if AddOrInsertItem returned false for a chosen row.
        /// </summary>
        private void SelectNextGoodsRow(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection selectRows = itemGrid.SelectedRows;
            int currRow = -1;
            bool bNeedCreaeSpxx = true;
            if (selectRows.Count > 0)
            {
                currRow = itemGrid.SelectedRows[0].Index;
                bNeedCreaeSpxx = AddOrInsertItem(currRow);
            }
            else if (itemGrid.Rows.Count > 0 && itemGrid.CurrentCell.RowIndex != itemGrid.Rows.Count - 1)
            {
                currRow = itemGrid.CurrentCell.RowIndex;
                bNeedCreaeSpxx = AddOrInsertItem(currRow);
            }
            else
            {
                bNeedCreaeSpxx = AddOrInsertItem(-1);
                if (bNeedCreaeSpxx)
                {
                    // After a successful add with -1, the target becomes the last row. If the grid
                    // is still empty, -1 is clamped to 0.
                    currRow = itemGrid.Rows.Count - 1;

                    if (currRow == -1)
                    {
                        currRow = 0;
                    }
                }
            }
            if (!(currRow == -1))
            {
                itemGrid.CurrentCell = itemGrid.Rows[currRow].Cells[0];
            }
        }

        #endregion

        #region 商品操作区域控制

        /// <summary>
        /// 删除表格当前行的商品
        /// </summary>
        private void OnDeleteGoodsClick(object sender, EventArgs e)
        {
            // The floating combo is hidden first so it does not stay over a removed row. The grid
            // row is removed only when invoice.DelSpxx succeeds, which keeps grid indexes matched
            // to invoice items; totals are refreshed either way.
            if (itemGrid.CurrentCell == null)
            {
                return;
            }
            ///首先隐藏下拉框控件
            if (goodsNameCombo.Visible)
            {
                goodsNameCombo.Visible = false;
            }
            int row = itemGrid.CurrentCell.RowIndex;
            Dictionary<InvoiceItemField, string> d = invoice.GetSpxx(row);
            if (invoice.DelSpxx(row))
            {
                itemGrid.Rows.RemoveAt(row);
            }
            else
            {
                MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);
            }
            RefreshTotals();
        }

        private void OnGoodsGridMouseUp(object sender, MouseEventArgs e)
        {
            // Releasing the mouse over the grid commits any pending cell edit through
            // CommitGridEdit.
            CommitGridEdit();
        }

        #endregion

        #region 控制发票明细列表
        private void OnGoodsRowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            CustomStyleDataGrid dgv = (CustomStyleDataGrid)sender;
            // Any added row enables both the add and delete buttons.
            AddRowButton.Enabled=true;
            DeleteRowButton.Enabled=true;
        }

        private void OnGoodsRowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // When the last row is removed, only delete is disabled; add stays enabled.
            if (itemGrid.Rows.Count == 0)
            {
                DeleteRowButton.Enabled = false;
            }
        }

        private void dgridViewLCNew_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            CustomStyleDataGrid dataGrid = sender as CustomStyleDataGrid;
            if (dataGrid == null || dataGrid.CurrentRow==null) return;
            //获取当前行号
            int currRowIndex = dataGrid.CurrentRow.Index;
            //获取当前列号
            int currcolIndex = dataGrid.CurrentCell.ColumnIndex;            

            int keyCode = e.KeyValue;

            // The row count is captured before any append. After a successful AddOrInsertItem(-1),
            // the new row's index therefore equals rows, which is why Rows[rows] is used below.
            int rows = dataGrid.Rows.Count;
            int cols = dataGrid.Columns.Count;
            //当按下向下键时
            if (keyCode == 40)
            {
                // Down on the last row appends a goods line only when the grid is editable and
                // closeConfirmed is false.
                if (currRowIndex == rows - 1 && !closeConfirmed && !dataGrid.ReadOnly)
                {
                    AddOrInsertItem(-1);
                }
            }
            //当按下Tab键时
            if (keyCode == 9)
            {
                // Tab appends only from the last cell of the last row, then moves to the new row's
                // first cell.
                if (currRowIndex == rows - 1 && currcolIndex == cols - 1 && !closeConfirmed && !dataGrid.ReadOnly)
                {
                    if (AddOrInsertItem(-1))
                    {
                        dataGrid.CurrentCell = dataGrid.Rows[rows].Cells[0];
                    }
                }
            }

            //当按下Enter键时
            if (keyCode == 13)
            {
                //如果此时不是最后一列
                if (currcolIndex < cols - 1)
                {
                    //把行右移一格
                    dataGrid.CurrentCell = dataGrid.Rows[currRowIndex].Cells[currcolIndex + 1];
                }
                else
                {
                    //天机条件加入非只读状态
                    if (currRowIndex == rows - 1 && !closeConfirmed && !dataGrid.ReadOnly)
                    {
                        if (AddOrInsertItem(-1))
                        {
                            //把行下移一格
                            dataGrid.CurrentCell = dataGrid.Rows[rows].Cells[0];
                        }
                    }
                    else if (currRowIndex < rows - 1)
                    {
                        //把行下移一格
                        dataGrid.CurrentCell = dataGrid.Rows[currRowIndex + 1].Cells[0];
                    }
                    else
                    {
                        // On the last cell of the last row in a read-only or close-confirmed grid,
                        // a Tab is sent so focus leaves the grid.
                        SendKeys.Send("{TAB}");
                    }
                }
            }

            //当按下Del键时
            if (keyCode == 46)
            {
                if (!dataGrid.ReadOnly)
                {
                    // The delete handler ignores its arguments, so nulls are passed.
                    OnDeleteGoodsClick(null, null);
                }
            }
        }

        /// <summary>
        /// Column 0 goes to SetSpmc and column 1 to SetJe; any other column leaves success false.
        /// The row is always redrawn from invoice.GetSpxx(row), so the grid shows what the invoice
        /// actually stored.
        /// </summary>
        private void dgridViewLCNew_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            CustomStyleDataGrid dgv = (CustomStyleDataGrid)sender;
            int row = e.RowIndex;
            int col = e.ColumnIndex;
            //获取单元格数据
            object Cell_value = dgv.Rows[row].Cells[col].Value;
            //把树脂转换为字符模式
            string val = Cell_value == null ? "" : Cell_value.ToString();
            bool success=false;

            switch (col)
            {
                case 0:
                    success = invoice.SetSpmc(row, val);
                    break;
                case 1:
                    success = invoice.SetJe(row, val);
                    break;
            }
            if (!success)
            {
                MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);

            }
            //调用RefreshGridRow方法把编辑区的数据与表格保存在一起
            RefreshGridRow(invoice.GetSpxx(row), row);
        }

        #endregion

        #region 行头点击切换选择模式
        /// <summary>
        /// 点击行头时整行选中，否则按单元格选择
        /// </summary>
        private void OnGoodsCellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A click on a row header (ColumnIndex -1) switches to full-row selection and selects
            // that row; a column-header corner click with row -1 changes nothing. Any cell click
            // goes back to cell selection. SelectNextGoodsRow reads SelectedRows, which depends on
            // this mode.
            CustomStyleDataGrid dgridViewLCNew = (CustomStyleDataGrid)sender;
            int selectColumns = e.ColumnIndex;
            int selectRow = e.RowIndex;
            if (selectColumns == -1)
            {
                if (selectRow >= 0)
                {
                    dgridViewLCNew.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                    dgridViewLCNew.Rows[selectRow].Selected = true;
                }
            }
            else
            {
                dgridViewLCNew.SelectionMode = DataGridViewSelectionMode.CellSelect;
            }
        }

        #endregion

        #region 触发下拉列表项事件
        /// <summary>
        /// 触发下拉列表项事件
        /// </summary>
        private void OnGoodsCurrentCellChanged(object sender, EventArgs e)
        {
            CustomStyleDataGrid DataGridview = (CustomStyleDataGrid)sender;
            // The combo is looked up among the grid's child controls by name; if it is not a
            // child, the result is null and it is never moved.
            AlritecMultiCombox combox = DataGridview.Controls["cmboxSpmc"] as AlritecMultiCombox;
            //当开发者修改zuihou一个表格明细并把其设为只读时会使得名称下拉选择框出现在其它界面上
            if (DataGridview.CurrentCell != null&&!DataGridview.CurrentRow.ReadOnly)
            {
                //获取树脂
                DataGridViewColumn column = DataGridview.CurrentCell.OwningColumn;

                //该判断因为在单元格的内容发生改变的时候会再一次触发SelectionChanged事件，所以这时候不能获取到单元格的位置，会出异常
                if (column.Name.Equals("ColumnSPMC"))
                {
                    int columnIndex = column.Index;
                    int rowIndex = DataGridview.CurrentCell.RowIndex;
                    // With cutOverflow false, the full cell rectangle is returned even when the
                    // cell is partly scrolled out. The rectangle is in grid client coordinates,
                    // which match the combo's position inside the grid.
                    Rectangle rect = DataGridview.GetCellDisplayRectangle(columnIndex, rowIndex, false);
                    //textbox的位置换成当前界面相应的位置
                    if (combox != null)
                    {
                        combox.Left = rect.Left;
                        combox.Top = rect.Top;
                        combox.Width = rect.Width;
                        combox.Height = rect.Height;
                        // Copies the cell text into the combo and clears the old search results so
                        // a stale list is not shown. The combo is then displayed and focused over
                        // the cell.
                        combox.Text = DataGridview.CurrentCell.Value == null ? "" : DataGridview.CurrentCell.Value.ToString();
                        DataTable dt = combox.DataSource;
                        if (dt != null)
                            dt.Clear();
                        combox.Visible = true;
                        combox.Focus();
                    }
                }
                else
                {
                    // Moving to any column other than ColumnSPMC hides the combo.
                    if (combox != null)
                        combox.Visible = false;
                }
            }
            else if(DataGridview.CurrentRow!=null&&DataGridview.CurrentRow.ReadOnly)
            {
                // A read-only current row hides the combo so it cannot edit that row.
                if (combox != null&&combox.Visible)
                {
                    combox.Visible = false;
                }
            }
        }
        #endregion

        #region 定义编辑完成事件
        /// <summary>
        /// 把事件添加进去
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGoodsEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            //将该文本框保存
            editingControl = (DataGridViewTextBoxEditingControl)e.Control;
            // Stores the editing text box and attaches the key filter to it. The cast throws if a
            // column uses an editing control other than a text box.
            editingControl.KeyPress -= new KeyPressEventHandler(OnEditingKeyPress);
            editingControl.KeyPress += new KeyPressEventHandler(OnEditingKeyPress);

        }

        /// <summary>
        /// Acts only when the editing text box sits inside a AlritecMultiCombox that is itself a
        /// child of the grid; otherwise the key passes through unchanged.
        /// </summary>
        private void OnEditingKeyPress(object sender, KeyPressEventArgs e)
        {
            //由Sender获得DataGridViewTextBoxEditingControl
            AlritecMultiCombox combox = ((DataGridViewTextBoxEditingControl)sender).Parent as AlritecMultiCombox;

            if (combox == null)
            {
                return;
            }

            CustomStyleDataGrid dgridViewLCNew = combox.Parent as CustomStyleDataGrid;
            if (dgridViewLCNew == null)
            {
                return;
            }
            //获得正在编辑的列名称
            string columnName = dgridViewLCNew.CurrentCell.OwningColumn.Name;

            //如果是数量这一列
            if (columnName.Equals("ColumnSL"))
            {
                DataGridViewTextBoxEditingControl txt = (DataGridViewTextBoxEditingControl)sender;
                // In ColumnSL, backspace and digits are allowed. A '-' is allowed only while the
                // text has none, at any caret position, and every other character is blocked; for
                // example, typing '-' into "12" is accepted, but a '.' is rejected.
                if (e.KeyChar.ToString() == "\b")
                {
                    e.Handled = false;
                }
                else if (e.KeyChar.ToString() == "-")
                {
                    if (txt.Text.IndexOf("-") < 0)
                        e.Handled = false;
                    else
                        e.Handled = true;
                }
                else if (!Char.IsDigit(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// 触发textbox的textchanged事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGoodsNameChanged(object sender, EventArgs e)
        {
            // Every text change writes the combo text into the current row's goods name and
            // redraws that row from the invoice. If the invoice rejects the name, its code and
            // params are shown.
            int row = itemGrid.CurrentRow.Index;
            string m_spmc = goodsNameCombo.Text;
            bool EquleSpmc = false;
            //对商品名称进行赋值
            EquleSpmc = invoice.SetSpmc(row, m_spmc);
            RefreshGridRow(invoice.GetSpxx(row), row);
            if (!EquleSpmc)
            {
                MessageManager.ShowMsgBox(invoice.GetCode(), invoice.Params);
            }
                
        }

        private void OnDetailMouseDown(object sender, MouseEventArgs e)
        {
            // Both the mouse-down handler and the click handler start the goods search through
            // SearchGoods.
            SearchGoods();
        }

        private void OnDetailClick(object sender, EventArgs e)
        {
            SearchGoods();
        }
        #endregion
    }
}
