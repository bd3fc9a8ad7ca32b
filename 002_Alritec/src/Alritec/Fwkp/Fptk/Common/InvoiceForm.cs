/*
 * Provides the shared behaviour of an invoice entry window. Initialize loads the layout and builds
 * two floating cell editors; OnLoad then attaches the grid events and button clicks one time, once
 * the derived window has taken the grid and buttons from the layout. Each edit is written into the
 * invoice model _fpxx first, and the grid is then redrawn from the model, so the model and not the
 * cells holds the values. CurrentGrid sends all editing to the list grid while the list window is
 * open, and QingdanFormClosing switches back and sets the list flag from the line count. Tax rate
 * options come from the rates the model reports as authorised, plus policy rates read from the
 * fplxyhsl table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Alritec.Framework.Dao;
using Alritec.Framework.MainForm;
using Alritec.Framework.MainForm.UpDown;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using log4net;

namespace Alritec.Fwkp.Fptk.Common.Forms
{
    /// <summary>
    /// 发票填开窗口的基类（增值税专普票、电子发票、卷票窗口由此派生）：版式由 XmlComponentFile 载入；
    /// 商品行表格（_DataGridView，开具清单时另有清单表格 _DataGridView_qd）按列的 DataPropertyName
    /// （没有时按列名）与发票模型 _fpxx 的商品行字段对应；商品名称与税率两列用浮在单元格上的
    /// _spmcBt、comboBox_SLV 录入；增行、删行、折扣、合计、含税切换、清单各按钮由派生窗口从版式取得，
    /// 窗口显示时接上基类的处理。派生窗口重写各 virtual 成员定制各自的规则。
    /// </summary>
    public partial class InvoiceForm : DockForm
    {
        /// <summary>发票模型校验通过的代码</summary>
        public const string VALIDATE_SUCCESS = BusinessObject.Invoice.SUCCESS;

        /// <summary>最近关闭清单窗口时发票是否开具清单</summary>
        public static bool qingdanflag;

        /// <summary>票面商品行数上限，超过时转为开具清单</summary>
        private const int FaceLines = 8;

        /// <summary>
        /// Used only by PolicyRates, to record failures of the rate query.
        /// </summary>
        private static readonly ILog log = LogUtil.GetLogger<InvoiceForm>();

        /// <summary>
        /// Invoice model that edits are written into; handlers redraw rows from it after each
        /// change, so it must be set before the form is used.
        /// </summary>
        protected BusinessObject.Invoice _fpxx;
        protected XmlComponentLoader _xmlComponentLoader;
        /// <summary>
        /// Layout file path; the derived window must set it before calling Initialize, which hands
        /// it to the loader.
        /// </summary>
        protected string XmlComponentFile;
        /// <summary>
        /// When true, _SetDataGridReadOnlyColumns locks every column, and the floating editors are
        /// never placed.
        /// </summary>
        protected bool _onlyShow;
        /// <summary>
        /// Face grid. OnLoad wires nothing while it is still null, so the derived window must
        /// assign it before the form loads.
        /// </summary>
        protected CustomStyleDataGrid _DataGridView;
        /// <summary>
        /// Non-null only while the list window is open; while it is set, CurrentGrid points to it
        /// and the face grid is drawn from the full line set.
        /// </summary>
        protected CustomStyleDataGrid _DataGridView_qd;
        /// <summary>
        /// Floated over column 0 and parented to whichever grid holds the active cell.
        /// </summary>
        protected AlritecMultiCombox _spmcBt;
        /// <summary>
        /// Floated over column 6; its items are SLV objects, rebuilt each time it is placed.
        /// </summary>
        protected AlritecCMB comboBox_SLV;
        /// <summary>
        /// Toolbar buttons taken from the layout by the derived window; Wire skips any that are
        /// left null.
        /// </summary>
        protected ToolStripButton _QingdanButton;
        protected ToolStripButton _AddRowButton;
        protected ToolStripButton _DelRowButton;
        protected ToolStripButton _ZhekouButton;
        protected ToolStripButton _StatisticButton;
        protected ToolStripButton _HsjbzButton;
        protected ToolStripButton _ChaeButton;

        /// <summary>清单窗口以“转明细”关闭</summary>
        protected bool QdToMx;

        /// <summary>最近一次单元格编辑是否被发票模型接受</summary>
        protected bool cellEndEdit = true;

        /// <summary>
        /// Set while rows are cleared and re-added, so the CurrentCellChanged and RowsRemoved
        /// events raised by that work neither place editors nor recompute totals in the middle of a
        /// redraw.
        /// </summary>
        protected bool isUpdating;

        /// <summary>
        /// Makes OnLoad attach handlers only once, even if it runs again.
        /// </summary>
        private bool wired;

        /// <summary>
        /// 载入版式：XmlComponentFile 指明的版式文件铺满窗口，建立商品名称与税率两个单元格编辑控件，
        /// 接上窗口的关闭、按键、缩放与开票人改名事件。stamp 是派生窗口加密的当前时间，基类不解读。
        /// 窗口与各查看窗口同大（964×702），版式的工具栏与商品表格都在其中
        /// </summary>
        protected void Initialize(byte[] stamp)
        {
            // Layout is suspended while the loader and editors are added, so the form is laid out
            // once at ResumeLayout.
            SuspendLayout();
            ClientSize = new Size(964, 702);
            _xmlComponentLoader = new XmlComponentLoader { Dock = DockStyle.Fill, Name = "xmlComponentLoader" };
            // XmlComponentFile is read here, so it must already hold the path.
            _xmlComponentLoader.XMLPath = XmlComponentFile;
            Controls.Add(_xmlComponentLoader);
            _spmcBt = new AlritecMultiCombox { Visible = false, AutoComplate = AutoComplateStyle.ByLike };
            _spmcBt.OnSelectValue += _spmcBt_OnSelectValue;
            _spmcBt.Leave += _spmcBt_leave;
            _spmcBt.OnTextChanged += _spmcBt_TextChanged;
            // The lambdas read CurrentGrid when the event fires, so the same editor also serves
            // the list grid while that grid is open.
            _spmcBt.OnAutoComplate += (sender, e) => _spmcBt.DataSource = _SpmcOnAutoCompleteDataSource(CurrentGrid, _spmcBt.Text);
            _spmcBt.OnButtonClick += (sender, e) => _SpmcSelect(CurrentGrid, 0, 0);
            // DropDownList prevents free text, so only listed SLV items can reach
            // SelectedIndexChanged.
            comboBox_SLV = new AlritecCMB { Visible = false, DropDownStyle = ComboBoxStyle.DropDownList };
            comboBox_SLV.SelectedIndexChanged += _comboBox_SLV_SelectedIndexChanged;
            // KeyPreview lets the form's KeyDown hook see keys before the focused control does.
            KeyPreview = true;
            KeyDown += _InvoiceForm_KeyDown;
            Resize += _InvoiceForm_Resize;
            FormClosing += _InvoiceForm_FormClosing;
            // Static event subscription; _InvoiceForm_FormClosing removes it, so FormMain does not
            // keep a reference to the closed window.
            FormMain.UpdateUserNameEvent += _FormMain_UpdateUserNameEvent;
            ResumeLayout(false);
        }

        /// <summary>显示时接上表格与各按钮（派生窗口此前已从版式取得它们）</summary>
        protected override void OnLoad(EventArgs e)
        {
            // If the derived window has not set _DataGridView by now, nothing is wired and wired
            // stays false.
            if (!wired && _DataGridView != null)
            {
                wired = true;
                WireGrid(_DataGridView);
                Wire(_AddRowButton, (sender, args) => _AddSpxx(-1));
                Wire(_DelRowButton, (sender, args) => DeleteCurrentRow(CurrentGrid));
                Wire(_ZhekouButton, OnDiscountClick);
                Wire(_StatisticButton, (sender, args) => CurrentGrid.Statistics(this));
                Wire(_HsjbzButton, _hsjbzButton_Click);
                // The list button first lets the derived window build the list form and then show
                // it; both hooks are empty in the base.
                Wire(_QingdanButton, (sender, args) =>
                {
                    _InitQingdanForm();
                    _ShowQingdanForm();
                });
                // Column locks are applied after the handlers are attached, from the column list
                // _SetReadOnlyColumns returns.
                _SetDataGridReadOnlyColumns(_DataGridView);
            }
            // The base Load event runs after the wiring, so Load handlers see a grid that is
            // already connected.
            base.OnLoad(e);
        }

        private static void Wire(ToolStripButton button, EventHandler handler)
        {
            if (button != null)
            {
                button.Click += handler;
            }
        }

        /// <summary>
        /// Used for both grids. Turning off the new-row line keeps grid row indexes equal to model
        /// line indexes, which each handler relies on when it passes RowIndex to _fpxx.
        /// </summary>
        private void WireGrid(CustomStyleDataGrid grid)
        {
            grid.AllowUserToAddRows = false;
            grid.CellEndEdit += _dataGridView_CellEndEdit;
            grid.CurrentCellChanged += _dataGridView_CurrentCellChanged;
            grid.RowsRemoved += _dataGridView_RowsRemoved;
        }

        /// <summary>正在编辑的表格：清单表格打开时为它，否则为票面表格</summary>
        protected CustomStyleDataGrid CurrentGrid => _DataGridView_qd ?? _DataGridView;

        #region 表格显示

        /// <summary>按 _fpxx 的全部商品行重画表格</summary>
        protected void _ShowDataGridMxxx(CustomStyleDataGrid grid)
        {
            if (grid == null || _fpxx == null)
            {
                return;
            }
            // The face grid shows only the face detail lines (GetMxxxs) while no list window is
            // open; the list grid, and the face grid during list editing, show every goods line
            // from GetSpxxs.
            List<Dictionary<InvoiceItemField, string>> lines = grid == _DataGridView && _DataGridView_qd == null ? _fpxx.GetMxxxs() : _fpxx.GetSpxxs();
            isUpdating = true;
            try
            {
                grid.Rows.Clear();
                for (int i = 0; i < lines.Count; i++)
                {
                    _ShowDataGrid(grid, lines[i], i);
                }
            }
            finally
            {
                // finally clears the flag even if a row fails to draw, so later cell events are
                // not ignored.
                isUpdating = false;
            }
            // The totals hook runs after the flag is cleared, once per full redraw.
            _SetHzxx();
        }

        protected void _ShowDataGrid(CustomStyleDataGrid grid)
        {
            _ShowDataGridMxxx(grid);
        }

        /// <summary>把商品行 spxx 写入表格第 row 行（没有该行时添上）</summary>
        protected void _ShowDataGrid(CustomStyleDataGrid grid, Dictionary<InvoiceItemField, string> spxx, int row)
        {
            // A grid with no columns, for example before the layout has created them, is left
            // untouched.
            if (grid == null || spxx == null || row < 0 || grid.Columns.Count == 0)
            {
                return;
            }
            // 表格没有供录入新行的空行：行号与商品行一一对应
            grid.AllowUserToAddRows = false;
            // Adds blank rows until the index exists; for example, writing row 3 into a 1-row grid
            // adds rows 1, 2 and 3.
            while (grid.Rows.Count <= row)
            {
                grid.Rows.Add();
            }
            // Columns with no matching field, and fields missing from spxx, keep whatever the cell
            // already showed.
            foreach (DataGridViewColumn column in grid.Columns)
            {
                InvoiceItemField field;
                if (TryField(column, out field) && spxx.ContainsKey(field))
                {
                    grid.Rows[row].Cells[column.Index].Value = Display(field, spxx[field]);
                }
            }
        }

        /// <summary>列对应的商品行字段：DataPropertyName，没有时为列名（先按大小写一致找，再不分大小写）</summary>
        private static bool TryField(DataGridViewColumn column, out InvoiceItemField field)
        {
            string name = string.IsNullOrEmpty(column.DataPropertyName) ? column.Name : column.DataPropertyName;
            // Enum.TryParse also accepts numeric text; IsDefined rejects numbers that are not enum
            // members, such as a column named "99".
            if (Enum.TryParse(name, false, out field) && Enum.IsDefined(typeof(InvoiceItemField), field))
            {
                return true;
            }
            // The second attempt upper-cases the name, so a column named "spmc" still maps to
            // SPMC.
            return Enum.TryParse(name.ToUpperInvariant(), false, out field) && Enum.IsDefined(typeof(InvoiceItemField), field);
        }

        /// <summary>税率列以百分数显示（0.13 显示为 13%）</summary>
        private static string Display(InvoiceItemField field, string value)
        {
            decimal rate;
            // "0.13" becomes 13 and shows as "13%"; "0.065" shows as "6.5%"; text that is not a
            // number is shown unchanged.
            if (field == InvoiceItemField.SLV && decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out rate))
            {
                return (rate * 100).ToString("0.##", CultureInfo.InvariantCulture) + "%";
            }
            return value;
        }

        /// <summary>按 _SetReadOnlyColumns 给出的列号（逗号分隔）锁定表格的列；只读窗口锁定全部</summary>
        protected void _SetDataGridReadOnlyColumns(CustomStyleDataGrid grid)
        {
            if (grid == null)
            {
                return;
            }
            // "7," yields {7}; blank and non-numeric items are ignored, and a null result counts
            // as empty.
            HashSet<int> locked = new HashSet<int>();
            foreach (string item in (_SetReadOnlyColumns() ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index;
                if (int.TryParse(item.Trim(), out index))
                {
                    locked.Add(index);
                }
            }
            foreach (DataGridViewColumn column in grid.Columns)
            {
                // _onlyShow overrides the list and locks every column.
                column.ReadOnly = _onlyShow || locked.Contains(column.Index);
            }
        }

        #endregion

        #region 单元格编辑

        /// <summary>结束表格的编辑，商品名称编辑控件中的文字写回发票</summary>
        protected void _CommitEditGrid()
        {
            // EndEdit raises CellEndEdit, so a pending cell value reaches the model before an add,
            // delete, discount or toggle changes the lines.
            CurrentGrid?.EndEdit();
            if (_spmcBt != null && _spmcBt.Visible)
            {
                _spmcBt_leave(_spmcBt, EventArgs.Empty);
            }
        }

        protected string _GetSpmcText()
        {
            return _spmcBt == null ? "" : _spmcBt.Text;
        }

        /// <summary>当前单元格为商品名称（第 0 列）或税率（第 6 列）时把对应编辑控件放到单元格上</summary>
        protected virtual void _dataGridView_CurrentCellChanged(object sender, EventArgs e)
        {
            CustomStyleDataGrid grid = sender as CustomStyleDataGrid;
            // Ignored during redraws, in read-only windows and when no cell is active.
            if (grid == null || isUpdating || _onlyShow || grid.CurrentCell == null)
            {
                return;
            }
            // Both editors are hidden first, so at most one is shown and none is left over another
            // column.
            _spmcBt.Visible = false;
            comboBox_SLV.Visible = false;
            int column = grid.CurrentCell.ColumnIndex;
            // Locked columns get no editor; this is how reset_fpxx's fixed rate keeps column 6 as
            // a plain cell.
            if (grid.Columns[column].ReadOnly || (column != 0 && column != 6))
            {
                return;
            }
            // cutOverflow false gives the full cell bounds, even when the cell is partly scrolled
            // out of view.
            Rectangle cell = grid.GetCellDisplayRectangle(column, grid.CurrentCell.RowIndex, false);
            Control editor = column == 0 ? (Control)_spmcBt : comboBox_SLV;
            // The grid becomes the parent, so the cell rectangle is already in the editor's
            // coordinates.
            editor.Parent = grid;
            editor.Bounds = cell;
            if (column == 0)
            {
                _spmcBt.Text = Convert.ToString(grid.CurrentCell.Value);
            }
            else
            {
                // The box is hidden before its items are cleared, so the resulting index change is
                // ignored by _comboBox_SLV_SelectedIndexChanged; items reflect the invoice's
                // current Fplx.
                comboBox_SLV.Items.Clear();
                comboBox_SLV.Items.AddRange(GetSlvList(_fpxx.Fplx));
            }
            editor.Visible = true;
            editor.BringToFront();
        }

        /// <summary>派生窗口把单元格写入发票后，按发票重画该行与合计；未被接受时也按发票还原</summary>
        protected virtual void _dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            CustomStyleDataGrid grid = sender as CustomStyleDataGrid;
            if (grid == null || _fpxx == null)
            {
                return;
            }
            // The row index doubles as the model line index; if the model has no line there,
            // _ShowDataGrid leaves the row as it is.
            _ShowDataGrid(grid, _fpxx.GetSpxx(e.RowIndex), e.RowIndex);
            _SetHzxx();
        }

        protected virtual void _dataGridView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // Totals are recomputed only for removals outside a redraw; a redraw calls _SetHzxx
            // itself.
            if (!isUpdating)
            {
                _SetHzxx();
            }
        }

        /// <summary>选中的税率写入当前商品行</summary>
        protected virtual void _comboBox_SLV_SelectedIndexChanged(object sender, EventArgs e)
        {
            CustomStyleDataGrid grid = CurrentGrid;
            SLV slv = comboBox_SLV.SelectedItem as SLV;
            // The Visible check ignores selection changes made while the box is hidden or being
            // filled.
            if (grid == null || grid.CurrentCell == null || slv == null || !comboBox_SLV.Visible)
            {
                return;
            }
            int row = grid.CurrentCell.RowIndex;
            // On refusal, the model's code and parameters give the message; the row is redrawn
            // either way, so the cell shows the model's rate.
            if (!_fpxx.SetSLv(row, slv.DataValue))
            {
                MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
            }
            _ShowDataGrid(grid, _fpxx.GetSpxx(row), row);
            _SetHzxx();
        }

        /// <summary>商品名称编辑控件中选中的商品写入当前行</summary>
        public virtual void _spmcBt_OnSelectValue(object sender, EventArgs e)
        {
            // SelectDict holds the picked candidate's columns by name.
            _SpmcOnSelectValue(CurrentGrid, _spmcBt.SelectDict);
        }

        /// <summary>离开商品名称编辑控件：名称写入当前行并收起控件</summary>
        public virtual void _spmcBt_leave(object sender, EventArgs e)
        {
            CustomStyleDataGrid grid = CurrentGrid;
            // Hidden first, even when there is nothing to write.
            _spmcBt.Visible = false;
            if (grid == null || grid.CurrentCell == null || _fpxx == null)
            {
                return;
            }
            int row = grid.CurrentCell.RowIndex;
            // Writes only when the text differs from the model's name, so leaving an unchanged
            // cell raises no model error; a missing line skips the write.
            if (_fpxx.GetSpxx(row) != null && _fpxx.GetSpxx(row)[InvoiceItemField.SPMC] != _spmcBt.Text && !_fpxx.SetSpmc(row, _spmcBt.Text))
            {
                MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
            }
            _ShowDataGrid(grid, _fpxx.GetSpxx(row), row);
        }

        /// <summary>商品名称随录入显示在单元格中并写入当前商品行</summary>
        protected void _spmcBt_TextChanged(object sender, EventArgs e)
        {
            CustomStyleDataGrid grid = CurrentGrid;
            // _SpmcChangeError lets derived windows block these live writes; the base never
            // blocks.
            if (grid != null && grid.CurrentCell != null && grid.CurrentCell.ColumnIndex == 0 && !_SpmcChangeError())
            {
                // Each keystroke updates both the cell and the model line, so the name is current
                // before the editor is left.
                grid.CurrentCell.Value = _spmcBt.Text;
                _fpxx.SetSpmc(grid.CurrentCell.RowIndex, _spmcBt.Text);
            }
        }

        #endregion

        #region 商品行

        /// <summary>在 index 处（负数为末尾）加一个空白商品行，取默认税目与税率</summary>
        protected virtual bool _AddSpxx(int index)
        {
            CustomStyleDataGrid grid = CurrentGrid;
            if (_fpxx == null || grid == null)
            {
                return false;
            }
            // Commits first, so a pending edit lands on its own line before the insert shifts
            // rows.
            _CommitEditGrid();
            // The blank line takes the invoice's ZyfpLx and Hsjbz, so it matches the invoice's
            // settings.
            Spxx spxx = new Spxx("", _SetDefaultSpsm(), _SetDefaultSpsLv()) { ZyfpLx = _fpxx.ZyfpLx, Hsjbz = _fpxx.Hsjbz };
            // A negative index becomes the current line count and appends; with 3 lines, -1
            // inserts at position 3.
            int added = _fpxx.InsertSpxx(index < 0 ? _fpxx.GetSpxxs().Count : index, spxx);
            // A negative result means the model refused the line; otherwise it is the position
            // used below to focus the new row.
            if (added < 0)
            {
                MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                return false;
            }
            _ShowDataGridMxxx(grid);
            // Guards against the redrawn grid having fewer rows than that position, since the face
            // grid lists GetMxxxs rather than every line.
            if (grid.Rows.Count > added)
            {
                // Focusing column 0 raises CurrentCellChanged, which places the name editor on the
                // new row.
                grid.CurrentCell = grid.Rows[added].Cells[0];
            }
            return true;
        }

        /// <summary>可删除当前行：有选中行且不是被折扣的商品行</summary>
        protected virtual bool _CheckDelSPRow(CustomStyleDataGrid dataGrid)
        {
            // No line in the model at the current row counts as not deletable.
            if (dataGrid == null || dataGrid.CurrentRow == null || _fpxx.GetSpxx(dataGrid.CurrentRow.Index) == null)
            {
                return false;
            }
            // FPHXZ is stored as text, so the SXED value is compared as its number in string form;
            // a line with that marker is refused.
            return _fpxx.GetSpxx(dataGrid.CurrentRow.Index)[InvoiceItemField.FPHXZ] != ((int)FPHXZ.SXED).ToString();
        }

        private void DeleteCurrentRow(CustomStyleDataGrid grid)
        {
            // The pending edit is committed before the check, so the check and delete see the
            // model's current state.
            _CommitEditGrid();
            if (!_CheckDelSPRow(grid))
            {
                return;
            }
            // On refusal, the model's message is shown and the grid is left as it was.
            if (!_fpxx.DelSpxx(grid.CurrentRow.Index))
            {
                MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                return;
            }
            _ShowDataGridMxxx(grid);
        }

        /// <summary>给当前行加折扣行：折扣金额由录入框取得</summary>
        private void OnDiscountClick(object sender, EventArgs e)
        {
            CustomStyleDataGrid grid = CurrentGrid;
            _CommitEditGrid();
            if (grid == null || grid.CurrentRow == null)
            {
                return;
            }
            int row = grid.CurrentRow.Index;
            // Null means the box was closed without OK; empty text is still passed to the model,
            // which decides.
            string amount = Prompt("折扣金额", "");
            if (amount == null)
            {
                return;
            }
            // The model derives the discount rate from the amount for the current row, and AddZkxx
            // then adds the discount line; a null rate or a negative result means it refused.
            string rate = _fpxx.GetZkLv(row, 1, amount);
            if (rate == null || _fpxx.AddZkxx(row, 1, rate, amount) < 0)
            {
                MessageManager.ShowMsgBox(_fpxx.GetCode(), _fpxx.Params);
                return;
            }
            _ShowDataGridMxxx(grid);
        }

        private string Prompt(string title, string value)
        {
            // Modal box built in code; ShowDialog(this) centres on and blocks this window, and
            // using disposes it together with its controls.
            using (System.Windows.Forms.Form box = new System.Windows.Forms.Form { Text = title, ClientSize = new Size(260, 70), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                TextBox text = new TextBox { Text = value, Dock = DockStyle.Top };
                Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                box.Controls.Add(text);
                box.Controls.Add(ok);
                box.AcceptButton = ok;
                // Text is returned only for OK, whether clicked or reached with Enter through
                // AcceptButton; closing from the title bar returns null.
                return box.ShowDialog(this) == DialogResult.OK ? text.Text : null;
            }
        }

        /// <summary>含税价切换：单价、金额在含税与不含税之间换算后重画</summary>
        protected void _hsjbzButton_Click(object sender, EventArgs e)
        {
            _CommitEditGrid();
            // The toggle applies to CurrentGrid, so it also works on the list grid.
            _SetHsjxx(CurrentGrid, !_fpxx.Hsjbz);
            ToolStripButton button = sender as ToolStripButton;
            if (button != null)
            {
                // After the toggle, the button shows the model's flag rather than flipping on its
                // own.
                button.Checked = _fpxx.Hsjbz;
            }
        }

        /// <summary>在所给表格上切换含税价（hsjbz）并重画</summary>
        protected virtual void _SetHsjxx(CustomStyleDataGrid dataGridView1, bool hsjbz)
        {
            // The flag is set before the redraw, so the redraw shows prices as the model now
            // reports them.
            _fpxx.Hsjbz = hsjbz;
            _ShowDataGridMxxx(dataGridView1);
        }

        /// <summary>按发票重设窗口状态：含税价按钮、税率列表、锁定的列；fixedRate 时税率列不可改</summary>
        protected void reset_fpxx(bool fixedRate)
        {
            if (_HsjbzButton != null)
            {
                _HsjbzButton.Checked = _fpxx.Hsjbz;
            }
            // The rate list is rebuilt for the invoice's current type.
            comboBox_SLV.Items.Clear();
            comboBox_SLV.Items.AddRange(GetSlvList(_fpxx.Fplx));
            // Hidden so that neither editor is left over a cell whose line has changed.
            _spmcBt.Visible = false;
            comboBox_SLV.Visible = false;
            // This resets ReadOnly on every column, so the fixed-rate lock must be applied after
            // it.
            _SetDataGridReadOnlyColumns(_DataGridView);
            // Count > 6 guards the column index on layouts with fewer columns.
            if (fixedRate && _DataGridView != null && _DataGridView.Columns.Count > 6)
            {
                _DataGridView.Columns[6].ReadOnly = true;
            }
        }

        #endregion

        #region 清单

        /// <summary>
        /// 清单窗口的表格与按钮接到本窗口：复核键为含税切换，另三键增行、删行、选商品；清单窗口打开期间
        /// 发票按清单行数上限录入，关闭时再按行数定是否开具清单
        /// </summary>
        protected void _SetQingdanFormProp(System.Windows.Forms.Form qingdan, CustomStyleDataGrid grid, ToolStripButton checkButton,
            ToolStripButton removeButton, ToolStripButton addButton, ToolStripButton editButton)
        {
            // From here, CurrentGrid is the list grid, so the editors, add and delete act on it.
            _DataGridView_qd = grid;
            // The invoice is flagged for a list while the window is open; the final flag is
            // decided when it closes.
            _fpxx.SetQdbz(true);
            // Each call adds handlers to the grid and buttons passed in, so it is meant to run
            // once per list window.
            WireGrid(grid);
            Wire(checkButton, _hsjbzButton_Click);
            Wire(removeButton, (sender, e) => DeleteCurrentRow(grid));
            Wire(addButton, (sender, e) => _AddSpxx(-1));
            Wire(editButton, (sender, e) => _SpmcSelect(grid, 0, 0));
            qingdan.FormClosing += QingdanFormClosing;
            // Drawn after _DataGridView_qd is set, so it shows every line from GetSpxxs.
            _ShowDataGridMxxx(grid);
            _SetDataGridReadOnlyColumns(grid);
        }

        /// <summary>清单窗口关闭：转明细或不超过票面行数时不开清单，否则开具清单；票面表格重画</summary>
        protected virtual void QingdanFormClosing(object sender, FormClosingEventArgs e)
        {
            // Commits while the list grid is still current, so pending list edits reach the model.
            _CommitEditGrid();
            // The editors are detached from the closing list grid; CurrentCellChanged re-parents
            // them when next needed.
            _spmcBt.Parent = null;
            comboBox_SLV.Parent = null;
            // Cleared before the redraw, so CurrentGrid and the face grid go back to the face
            // detail lines.
            _DataGridView_qd = null;
            // For example, 10 lines without QdToMx leave the list flag on; 8 lines, or any count
            // with QdToMx, turn it off.
            _fpxx.SetQdbz(!QdToMx && _fpxx.GetSpxxs().Count > FaceLines);
            // The result is kept in the static field, readable after this window is gone.
            qingdanflag = _fpxx.Qdbz;
            _ShowDataGridMxxx(_DataGridView);
        }

        protected virtual void _InitQingdanForm()
        {
        }

        protected virtual void _ShowQingdanForm()
        {
        }

        #endregion

        #region 税率

        /// <summary>
        /// 各发票种类可选的税率：每个种类一个列表（派生窗口按种类改写），本发票种类的列表为金税卡
        /// 对它授权的税率
        /// </summary>
        protected virtual Dictionary<InvoiceType2, List<SLV>> _GetSLvList()
        {
            Dictionary<InvoiceType2, List<SLV>> lists = new Dictionary<InvoiceType2, List<SLV>>();
            // Each listed type starts with an empty list, so GetSlvList returns no options for
            // those types rather than missing them.
            foreach (InvoiceType2 kind in new[] { InvoiceType2.ZYFP, InvoiceType2.PTFP, InvoiceType2.HYFP, InvoiceType2.JDCFP, InvoiceType2.JSFP, InvoiceType2.DZFP })
            {
                lists[kind] = new List<SLV>();
            }
            if (_fpxx != null)
            {
                List<SLV> list = new List<SLV>();
                foreach (string rate in AuthorisedRates())
                {
                    string show = Display(InvoiceItemField.SLV, rate);
                    // Each authorised rate becomes one option, with "0.13" as the data value and
                    // "13%" as both display texts.
                    list.Add(new SLV(_fpxx.Fplx, _fpxx.ZyfpLx, rate, show, show));
                }
                // Only the invoice's own type gets real rates.
                lists[_fpxx.Fplx] = list;
            }
            return lists;
        }

        private IEnumerable<string> AuthorisedRates()
        {
            // "0.13, 0.09;0.13" yields "0.13" and "0.09"; blanks are skipped, duplicates dropped
            // and first-seen order kept.
            return (_fpxx == null ? "" : _fpxx.GetSqSLv()).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(r => r.Trim()).Where(r => r != "").Distinct();
        }

        /// <summary>税率下拉框的选项</summary>
        protected object[] GetSlvList(InvoiceType2 fplx)
        {
            Dictionary<InvoiceType2, List<SLV>> lists = _GetSLvList();
            List<SLV> list;
            // A null dictionary or an unknown type gives an empty array.
            return lists != null && lists.TryGetValue(fplx, out list) ? list.Cast<object>().ToArray() : new object[0];
        }

        /// <summary>与税率文字（数值或显示文字）相符的税率选项；没有时以该文字建立一项</summary>
        protected SLV _GetSLv(InvoiceType2 fplx, string slv, int showDisable)
        {
            foreach (object item in GetSlvList(fplx))
            {
                SLV candidate = (SLV)item;
                // Matches on either form, so "0.13" and "13%" find the same option.
                if (candidate.DataValue == slv || candidate.ShowValue == slv)
                {
                    return candidate;
                }
            }
            // The fallback option keeps the given text as its data value and shows it through
            // Display.
            return new SLV(fplx, _fpxx.ZyfpLx, slv, Display(InvoiceItemField.SLV, slv), Display(InvoiceItemField.SLV, slv));
        }

        /// <summary>税率选项文字的数值（"13%" 为 "0.13"）；不是数值时为空</summary>
        protected string GetSL(string text)
        {
            decimal rate;
            // "13%" parses as 13 and is divided by 100 to give "0.13"; "0.06" without a percent
            // sign stays "0.06"; "abc" gives "".
            string value = (text ?? "").Trim();
            bool percent = value.EndsWith("%");
            if (!decimal.TryParse(value.TrimEnd('%'), NumberStyles.Number, CultureInfo.InvariantCulture, out rate))
            {
                return "";
            }
            return (percent ? rate / 100 : rate).ToString("0.#####", CultureInfo.InvariantCulture);
        }

        /// <summary>新商品行的默认税率：授权税率中的第一个</summary>
        protected virtual string _SetDefaultSpsLv()
        {
            // Empty text when the model authorises no rate.
            return AuthorisedRates().FirstOrDefault() ?? "";
        }

        /// <summary>新商品行的默认税目（设置 DefaultSpsm）</summary>
        protected string _SetDefaultSpsm()
        {
            return PropertyUtil.GetValue("DefaultSpsm");
        }

        /// <summary>锁定的列号（逗号分隔）：税额列（第 7 列）由金额与税率算出</summary>
        protected virtual string _SetReadOnlyColumns()
        {
            // The trailing comma is harmless, because empty entries are dropped when the list is
            // parsed.
            return "7,";
        }

        /// <summary>
        /// 商品分类编码规定的税率：编码表是主程序的数据，此处只记录了编码对应优惠政策的税率
        /// （fplxyhsl 表，以编码为 yhzc_code 时）；isPercent 为真时以百分数给出
        /// </summary>
        protected string[] GetSYSlv(string flbm, bool isPercent)
        {
            // When isPercent is true, each rate is turned back into percent text, so "0.03"
            // becomes "3%".
            return PolicyRates(flbm).Select(r => isPercent ? Display(InvoiceItemField.SLV, r) : r).ToArray();
        }

        /// <summary>优惠政策（fplxyhsl 表的 yhzc_code）下的税率，如 "3%,5%" 给出 0.03 与 0.05</summary>
        protected List<string> yhzc2slv(string yhzc)
        {
            return PolicyRates(yhzc);
        }

        private static List<string> PolicyRates(string code)
        {
            List<string> rates = new List<string>();
            // A null or empty code returns an empty list without querying.
            if (string.IsNullOrEmpty(code))
            {
                return rates;
            }
            try
            {
                // The code is passed as a query parameter, not joined into the SQL text.
                ArrayList rows = FptkDb.Open().querySQL("SELECT slvs FROM fplxyhsl WHERE yhzc_code = @code",
                    new Dictionary<string, object> { { "code", code } });
                foreach (Dictionary<string, object> row in rows)
                {
                    // Values are split on commas or spaces, and each part is divided by 100
                    // whether or not it carries a percent sign; "3%" and "3" both give "0.03", and
                    // non-numeric parts are skipped.
                    foreach (string part in Convert.ToString(row["slvs"]).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        decimal rate;
                        if (decimal.TryParse(part.Trim().TrimEnd('%'), NumberStyles.Number, CultureInfo.InvariantCulture, out rate))
                        {
                            rates.Add((rate / 100).ToString("0.#####", CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On failure, the error is logged and whatever rates were read so far are
                // returned.
                log.Error("fplxyhsl: " + e.Message);
            }
            return rates;
        }

        #endregion

        #region 其他

        /// <summary>是否稀土商品（名称以 *稀土 开头的税收分类简称）</summary>
        protected bool isXT(string spmc)
        {
            // Leading spaces are ignored, and null counts as empty text.
            return (spmc ?? "").TrimStart().StartsWith("*稀土");
        }

        /// <summary>商品编码表版本：启用商品编码时为主程序的最新版本，否则为空</summary>
        protected string getbmbbbh()
        {
            // Empty when commodity codes are not enabled.
            return FLBM_lock.isFlbm() ? new SPFLService().GetMaxBMBBBH() : "";
        }

        /// <summary>
        /// 选中的商品（第 3 项税率、第 7 项单价）是含税价（第 12 项“含税税率”）时换为不含税单价；
        /// 税率或单价不是数值时返回 false
        /// </summary>
        protected bool Update_SP(object[] item)
        {
            decimal rate, price;
            // At least 13 items are required, because item 12 is written below; a rate that is not
            // a number fails.
            if (item == null || item.Length < 13
                || !decimal.TryParse(Convert.ToString(item[3]), NumberStyles.Number, CultureInfo.InvariantCulture, out rate))
            {
                return false;
            }
            string text = Convert.ToString(item[7]);
            // An empty price stays empty, and only the label at item 12 changes.
            if (text != "")
            {
                if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out price))
                {
                    return false;
                }
                // Price 113 at rate 0.13 gives 113 / 1.13 = 100, shown as "100"; the result is
                // rounded to 8 decimals, midpoint away from zero, and trailing zeros are dropped.
                item[7] = Math.Round(price / (1 + rate), 8, MidpointRounding.AwayFromZero).ToString("0.########", CultureInfo.InvariantCulture);
            }
            item[12] = "不含税税率";
            return true;
        }

        /// <summary>购方（或销方名称、税号）下拉框：录入时按 _GfxxOnAutoCompleteDataSource 取候选，选中后 _GfxxSetValue</summary>
        protected void _SetGfxxControl(AlritecMultiCombox combo, string column)
        {
            // The lambdas call the virtual hooks when the event fires, so derived overrides take
            // effect.
            SetPartyControl(combo, column, text => _GfxxOnAutoCompleteDataSource(text), _GfxxSetValue, text => _GfxxSelect(text, 0));
        }

        /// <summary>销方（地址电话、银行账号）下拉框，同上用 Xfxx 各成员</summary>
        protected void _SetXfxxControl(AlritecMultiCombox combo, string column)
        {
            SetPartyControl(combo, column, text => _XfxxOnAutoCompleteDataSource(text), _XfxxSetValue, text => _XfxxSelect(text, 0));
        }

        private static void SetPartyControl(AlritecMultiCombox combo, string column, Func<string, DataTable> source,
            Action<Dictionary<string, string>> setValue, Action<string> select)
        {
            if (combo == null)
            {
                return;
            }
            // One column, with the given name used as both key and header, as wide as the box.
            combo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn(column, column, combo.Width));
            combo.OnAutoComplate += (sender, e) => combo.DataSource = source(combo.Text);
            combo.OnSelectValue += (sender, e) => setValue(combo.SelectDict);
            combo.OnButtonClick += (sender, e) => select(combo.Text);
        }

        protected virtual void _InvoiceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Undoes the static subscription made in Initialize.
            FormMain.UpdateUserNameEvent -= _FormMain_UpdateUserNameEvent;
        }

        /// <summary>开票人随登录用户改名</summary>
        protected virtual void _FormMain_UpdateUserNameEvent(string yhmc)
        {
            if (_fpxx != null)
            {
                _fpxx.Kpr = yhmc;
            }
        }

        #endregion

        #region 派生窗口定制

        /// <summary>
        /// Hooks for derived windows; the base returns null data sources, reports no name-change
        /// error, and does nothing for selection, keys, resize or totals.
        /// </summary>
        protected virtual DataTable _GfxxOnAutoCompleteDataSource(string str) { return null; }
        protected virtual DataTable _SpmcOnAutoCompleteDataSource(CustomStyleDataGrid dataGrid, string str) { return null; }
        protected virtual DataTable _XfxxOnAutoCompleteDataSource(string str) { return null; }
        protected virtual bool _SpmcChangeError() { return false; }
        protected virtual void _GfxxSelect(string value, int type) { }
        protected virtual void _GfxxSetValue(Dictionary<string, string> khxx) { }
        protected virtual void _XfxxSelect(string value, int type) { }
        protected virtual void _XfxxSetValue(Dictionary<string, string> khxx) { }
        protected virtual void _SpmcSelect(CustomStyleDataGrid parent, int type, int showDisableSLv) { }
        protected virtual void _InvoiceForm_KeyDown(object sender, KeyEventArgs e) { }
        protected virtual void _InvoiceForm_Resize(object sender, EventArgs e) { }
        protected virtual void _SetHzxx() { }

        /// <summary>选中商品的名称（键 SPMC、spmc 或 MC）写入当前行</summary>
        protected virtual void _SpmcOnSelectValue(CustomStyleDataGrid dataGrid, Dictionary<string, string> value)
        {
            // Keys are tried in the order SPMC, spmc, MC; a result holding both spmc and MC uses
            // spmc.
            string name = new[] { "SPMC", "spmc", "MC" }.Where(value.ContainsKey).Select(k => value[k]).FirstOrDefault();
            if (dataGrid == null || dataGrid.CurrentCell == null || name == null)
            {
                return;
            }
            _spmcBt.Text = name;
            // Going through the leave handler means a picked name is written, reported on refusal
            // and redrawn exactly like a typed one, and the editor is hidden.
            _spmcBt_leave(_spmcBt, EventArgs.Empty);
        }

        #endregion
    }
}
