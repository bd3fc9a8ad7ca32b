/*
 * Builds and wires up the freight invoice editing form. InitInvoiceHelper creates the helpers, the
 * floating goods-name combo, the toolbar handlers and the grid handlers. AddInvoiceItem then fills
 * the invoice header from the mapper, loads the tax-rate list and adds a first empty goods line.
 * The tax-rate combo is shared state: LoadSlvItems fills it, AddInvoiceItem reads its text for the
 * first line's code, and later changes reach OnTaxRateChanged. The goods-name combo is one editor
 * hosted inside the item grid; its Leave, select and Enter handlers look goods up by the typed
 * text, fall back to a service call, and pass one result to ShowSpmcSlv.
 */
using Alritec.Fwkp.Fptk.Common.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Startup;
using Alritec.Fwkp.BusinessObject;
using Alritec.Framework.Plugin.Core.Util;
using App.Invoicing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Alritec.Fwkp.Fptk.Common;
using log4net;
using System.Text;

namespace Alritec.Fwkp.Fptk.Form
{
    public partial class HYInvoiceForm : DockForm
	{
        #region 初始化
        /// <summary>
        /// 页面初始化
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private void AddInvoiceItem(InvoiceType2 fplx, string fpdm, string fphm)
		{
			// InitInvoiceHelper must run first because it creates invoiceService and invoiceHelper,
			// which every later step of this method uses.
			this.InitInvoiceHelper();
			if (TaxCardInstance.QYLX.ISTDQY)
			{
				this.DeleteItemMenu.Visible = false;
			}
			else
			{
				this.DeleteItemMenu.Visible = true;
			}
            // The second string-table entry is the default PropertyUtil.GetValue returns when the
            // property is unset; the result goes unchanged to CreateInvoice.
            string disableHLAdd = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(15618), ResourceStrings.StringTable.GetString(2720));
            // CreateInvoice must come before the header assignments below, since they all write
            // into this.invoice.
            CreateInvoice(false, disableHLAdd, fplx);
            this.invoice.Fpdm = fpdm;
            this.invoice.Fphm = fphm;
            this.invoice.Xfsh = this.invoiceService.GetTaxCode();
            this.invoice.Xfmc = this.invoiceService.GetCorporation();
            this.invoice.Kprq = this.invoiceService.GetCardDate();
            this.invoice.Kpr = Alritec.Framework.Startup.Login.UserInfo.Yhmc;
            // Payee and reviewer are copied from the pickers' current text at this moment; later
            // picks raise the OnSelectValue handlers wired in InitInvoiceHelper instead.
            this.invoice.Skr = this.categoryCombo.Text;
            this.invoice.Fhr = this.cmbReviewer.Text;
            this.invoice.Jqbh = this.invoiceService.GetMachineCode();
            // The result is read by position, element 0 to Zgswjg_dm and element 1 to Zgswjg_mc,
            // so a non-null array needs at least two elements or an IndexOutOfRangeException
            // follows.
            string[] swjg = invoiceService.GetAllInvoiceTypes();
            if (swjg != null)
            {
                this.invoice.Zgswjg_dm = swjg[0];
                this.invoice.Zgswjg_mc = swjg[1];
            }
            // LoadSlvItems reads this.invoice.Fplx, so it must run after CreateInvoice.
            this.LoadSlvItems();     //税率改为下拉列表显示

            // With no rates, hasRights is cleared and the method returns before any goods line is
            // added, so RefreshForm and ApplyInvoiceCode never run.
            if (this.InvoiceTypeCombo.Items.Count == 0)
			{
				this.isInit = false;
				MessageManager.ShowMsgBox(ResourceStrings.StringTable.GetString(3458), new string[] { ResourceStrings.StringTable.GetString(15644) });
				return;
			}
			// The selected rate's display text is turned into currentCode, which the first empty
			// Spxx line carries.
			this.currentCode = this.invoiceHelper.GetSLValue(this.InvoiceTypeCombo.Text);
			Spxx sp = new Spxx("", "", this.currentCode);
			// A negative return means failure; the message text comes from invoice.GetCode() and,
			// as with an empty rate list, the form is left unrefreshed.
			int ret = this.invoice.AddSpxx(sp);
			if (ret < 0)
			{
				this.isInit = false;
				MessageManager.ShowMsgBox(this.invoice.GetCode());
				return;
			}
			// The title and code label are set only after a line was added successfully.
			this.RefreshForm();
			this.ApplyInvoiceCode(fplx, fpdm);
			this.btnInvalidate.Visible = false;
		}
        #endregion

        /// <summary>
        /// 初始化税率信息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadSlvItems()
		{
            // GetSlvList gets the same Fplx and GetSqSLv values that SlListGetTag passes; its
            // result must not be null, since ToArray is called on it directly.
            List<SLV> slvs = this.invoiceHelper.GetSlvList(this.invoice.Fplx, this.invoice.GetSqSLv());
			// Clearing first makes a repeat call replace the list rather than append to it.
			// Setting SelectedIndex below raises SelectedIndexChanged, which reaches
			// OnTaxRateChanged once InitInvoiceHelper has wired it.
			this.InvoiceTypeCombo.Items.Clear();
			this.InvoiceTypeCombo.Items.AddRange(slvs.ToArray());
			if (this.InvoiceTypeCombo.Items.Count > 0)
			{
                // The saved preference is matched against each SLV's DataValue; an empty string
                // means nothing saved and the first rate is chosen.
                string slv = PropertyUtil.GetValue(ResourceStrings.StringTable.GetString(15672), "");
				if (slv == "")
				{
					this.InvoiceTypeCombo.SelectedIndex = 0;
					return;
				}
				// Starting at 0 makes an unmatched saved value fall back to the first rate.
				// Example: DataValues "a","b","c" with saved "b" select index 1; saved "z" selects
				// index 0.
				int index = 0;
                for (int i = 0; i < this.InvoiceTypeCombo.Items.Count; i++)
                {
                    SLV sl = ((SLV)this.InvoiceTypeCombo.Items[i]);
                    string sh = sl.DataValue;
                    if (sh == slv)
                    {
                        index = i;
                        break;
                    }
                }
                this.InvoiceTypeCombo.SelectedIndex = index;
            }
		}

        /// <summary>
        /// Enables or disables five header inputs; the remark and note boxes stay enabled and
        /// switch read-only instead. Borders are removed when the flag is false and are not
        /// restored by a later call with true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private void SetInputsEnabled(bool flag)
		{
			this.quantityText.Enabled = flag;
			this.remarkText.ReadOnly = !flag;
			this.noteText.ReadOnly = !flag;
			this.addressText.Enabled = flag;
			this.phoneText.Enabled = flag;
			if (!flag)
			{
				this.quantityText.BorderStyle = BorderStyle.None;
				this.remarkText.BorderStyle = BorderStyle.None;
				this.noteText.BorderStyle = BorderStyle.None;
				this.addressText.BorderStyle = BorderStyle.None;
				this.phoneText.BorderStyle = BorderStyle.None;
			}
		}

        /// <summary>
        /// Switches the six code and name pickers together between ReadOnly (rwrite false) and
        /// Advanced; the early return keeps the two branches apart.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private void SetPageStatic(bool rwrite)
		{
			if (!rwrite)
			{
				this.PrimaryCodeCombo.Edit = EditStyle.ReadOnly;
				this.PrimaryNameCombo.Edit = EditStyle.ReadOnly;
				this.SecondaryCodeCombo.Edit = EditStyle.ReadOnly;
				this.SecondaryNameCombo.Edit = EditStyle.ReadOnly;
				this.TertiaryCodeCombo.Edit = EditStyle.ReadOnly;
				this.TertiaryNameCombo.Edit = EditStyle.ReadOnly;
				return;
			}
			this.PrimaryCodeCombo.Edit = EditStyle.Advanced;
			this.PrimaryNameCombo.Edit = EditStyle.Advanced;
			this.SecondaryCodeCombo.Edit = EditStyle.Advanced;
			this.SecondaryNameCombo.Edit = EditStyle.Advanced;
			this.TertiaryCodeCombo.Edit = EditStyle.Advanced;
			this.TertiaryNameCombo.Edit = EditStyle.Advanced;
		}

		/// <summary>
		/// Resolves one SLV from a rate string and the given FPLX, passing the current invoice's
		/// Fplx and GetSqSLv alongside, as LoadSlvItems does for the full list.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private SLV SlListGetTag(string slv, int FPLX)
		{
			return this.invoiceHelper.GetSLv(slv, FPLX, this.invoice.Fplx, this.invoice.GetSqSLv());
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyInvoiceCode(InvoiceType2 fplx, string fpdm)
		{
            string str1 = this.invoiceService.FormatNumber(fpdm);
			// Only HYFP changes the title and code label; any other type leaves both as they were.
			if (fplx == InvoiceType2.HYFP)
			{
				this.Text = ResourceStrings.StringTable.GetString(15694);
				// A formatted code of exactly two characters gets a string-table separator after
				// its first character, so "AB" becomes "A", separator, "B"; other lengths are
				// shown as formatted.
				if (str1.Length == 2)
				{
					str1 = str1.Substring(0, 1) + ResourceStrings.StringTable.GetString(3836) + str1.Substring(1);
				}
				this.invoiceCodeLabel.Text = str1;
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void InitInvoiceHelper()
		{
            // Helpers are created fresh on each call; the goods combo is built before BindControls
            // and before it is placed in the grid below.
            invoiceService = new InvoiceDataMapper();
            invoiceHelper = new InvoiceHelper();
			this.CreateGoodsCombo();
			this.BindControls();
			this.ChooseDisplayFont();
			this.InvoiceTypeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.toolDropDownMenu.Visible = false;
			// The submit tooltip depends on closeConfirmed, the same flag that decides below
			// whether the editing handlers are wired at all.
			this.enabledToolButton.ToolTipText = (closeConfirmed ? ResourceStrings.StringTable.GetString(2644) : ResourceStrings.StringTable.GetString(2626));
			this.btnInvalidate.ToolTipText = ResourceStrings.StringTable.GetString(15726);
			this.btnImport.ToolTipText = ResourceStrings.StringTable.GetString(2558);
			this.ModeToggleButton.ToolTipText = ResourceStrings.StringTable.GetString(15738);
			this.AddRowButton.ToolTipText = ResourceStrings.StringTable.GetString(15756);
			this.DeleteRowButton.ToolTipText = ResourceStrings.StringTable.GetString(15772);
			this.marginToolButton.ToolTipText = ResourceStrings.StringTable.GetString(2534);
			// ModeToggleButton keeps a checked state between clicks; btnInvalidate does not.
			this.ModeToggleButton.CheckOnClick = true;
			this.btnInvalidate.CheckOnClick = false;
			this.enabledToolButton.Click += new EventHandler(this.OnSubmitClick);
			this.enabledToolButton.MouseDown += new MouseEventHandler(this.OnPanelMouseDown);
			this.btnInvalidate.Click += new EventHandler(this.OnCheckInvalidated);
			this.btnImport.Click += new EventHandler(this.OnLoadFromServiceClick);
			this.RedInvoiceButton.Click += new EventHandler(this.cmbRdoFpkj_MouseDown);
			this.AddItemMenu.Click += new EventHandler(this.OnRedButtonClick);
			this.CopyItemMenu.Click += new EventHandler(this.OnLoadFromFileClick);
			this.DeleteItemMenu.Click += new EventHandler(this.OnLoadFromPubService);
			this.清单发票切换.Click += new EventHandler(this.OnImportSetClick);
			this.moreMenuItemTwo.Click += new EventHandler(this.OnImportFileClick);
			this.moreMenuItemThree.Click += new EventHandler(this.OnAutoImportClick);
			this.ModeToggleButton.Click += new EventHandler(this.OnModeToggleClick);
			this.AddRowButton.Click += new EventHandler(this.SelectNextGoodsRow);
			// Both row buttons route MouseDown to OnGoodsGridMouseUp, which runs before their
			// Click handlers.
			this.AddRowButton.MouseDown += new MouseEventHandler(this.OnGoodsGridMouseUp);
			this.DeleteRowButton.Click += new EventHandler(this.OnDeleteGoodsClick);
			this.DeleteRowButton.MouseDown += new MouseEventHandler(this.OnGoodsGridMouseUp);
			this.marginToolButton.Click += new EventHandler(this.OnOkClicked);
			this.hiddenToolButton.Click += new EventHandler(this.OnStatisticsClick);
			this.categoryCombo.IsSelectAll = true;
			// Each picker gets one column as wide as the control, and its header row is not drawn.
			this.categoryCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", ResourceStrings.StringTable.GetString(2206), this.categoryCombo.Width));
            this.categoryCombo.DrawHead = false;

			this.cmbReviewer.IsSelectAll = true;
			this.cmbReviewer.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn("", ResourceStrings.StringTable.GetString(2206), this.cmbReviewer.Width));
            this.cmbReviewer.DrawHead = false;

            for (int i = 0; i < this.itemGrid.Columns.Count; i++)
			{
				this.itemGrid.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
			}
			// User add and delete are turned off, so rows change only through the handlers wired
			// here.
			this.itemGrid.AllowUserToAddRows = false;
			this.itemGrid.AllowUserToDeleteRows = false;
			this.itemGrid.StandardTab = false;
			this.itemGrid.MultiSelect = false;
			// This one column is read-only in both modes.
			this.itemGrid.Columns[ResourceStrings.StringTable.GetString(15486)].ReadOnly = true;
			this.itemGrid.GridStyle = CustomStyle.Office2007_Green;
			// When closeConfirmed is true none of these handlers are attached and the goods combo
			// never enters the grid; _SpmcBt_leave casts the combo's Parent to the grid, which
			// holds only after this branch.
			if (!closeConfirmed)
			{
				this.SetGfxxControl(this.PrimaryCodeCombo, ResourceStrings.StringTable.GetString(2514));
				this.SetGfxxControl(this.PrimaryNameCombo, ResourceStrings.StringTable.GetString(2506));
				this.SetGfxxControl(this.SecondaryCodeCombo, ResourceStrings.StringTable.GetString(2514));
				this.SetGfxxControl(this.SecondaryNameCombo, ResourceStrings.StringTable.GetString(2506));
				this.SetGfxxControl(this.TertiaryCodeCombo, ResourceStrings.StringTable.GetString(2514));
				this.SetGfxxControl(this.TertiaryNameCombo, ResourceStrings.StringTable.GetString(2506));
				this.WireGridEvents();
				this.itemGrid.Controls.Add(this.goodsNameCombo);
				this.SubscribeTextEvents();
				this.InvoiceTypeCombo.SelectedIndexChanged += new EventHandler(this.OnTaxRateChanged);
				this.LoadDrawerOptions();
				this.categoryCombo.OnSelectValue += new EventHandler(this.cmbBuyer_TextChanged);
				this.cmbReviewer.OnSelectValue += new EventHandler(this.SaveFirstComboValue);
				this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
				// A static event on the main form delivers user-name changes to OnUserNameUpdated.
				Alritec.Framework.MainForm.FormMain.UpdateUserNameEvent += new Alritec.Framework.MainForm.FormMain.UpdateUserNameDelegate(this.OnUserNameUpdated);
			}
            // KeyPreview lets OnFormKeyDown see key presses before the focused control, whatever
            // closeConfirmed is.
            base.KeyPreview = true;

            this.KeyDown += new KeyEventHandler(this.OnFormKeyDown);
            this.Resize += new EventHandler(this.OnFormSizeChanged);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void ChooseDisplayFont()
		{
			// The string-table name is a prefix: the first installed family whose name starts with
			// it is used in full; if none matches, the prefix itself is the family name.
			string family = ResourceStrings.StringTable.GetString(2668);
            foreach (FontFamily font in System.Drawing.FontFamily.Families)
			{
				if (font.Name.StartsWith(family))
				{
					family = font.Name;
					break;
				}
			}
            this.invoiceCodeLabel.Font = new System.Drawing.Font(family, (float)10);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WireGridEvents()
		{
			// With StandardTab off, Tab moves between cells instead of leaving the grid;
			// dgridViewLCNew_PreviewKeyDown sees keys before that handling.
			this.itemGrid.StandardTab = false;
			this.itemGrid.PreviewKeyDown += new PreviewKeyDownEventHandler(this.dgridViewLCNew_PreviewKeyDown);
			this.itemGrid.CellEndEdit += new DataGridViewCellEventHandler(this.dgridViewLCNew_CellEndEdit);
			this.itemGrid.CellMouseDown += new DataGridViewCellMouseEventHandler(this.OnGoodsCellMouseDown);
			this.itemGrid.CurrentCellChanged += new EventHandler(this.OnGoodsCurrentCellChanged);
			this.itemGrid.RowsAdded += new DataGridViewRowsAddedEventHandler(this.OnGoodsRowsAdded);
			this.itemGrid.RowsRemoved += new DataGridViewRowsRemovedEventHandler(this.OnGoodsRowsRemoved);
			this.itemGrid.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.OnGoodsEditingControlShowing);
			// The grid's own width-change event is routed to PositionEditorOverCell.
			this.itemGrid.CSDGridColumnWidthChanged += new CustomStyleDataGrid.CSDGridColumnWidthChangedHandler(this.PositionEditorOverCell);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void OnStatisticsClick(object sender, EventArgs e)
		{
			this.itemGrid.Statistics(this);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void CreateGoodsCombo()
		{
            // One combo is created and starts hidden; AddGoodsColumn runs before the completion
            // settings and handlers are attached.
            goodsNameCombo = new AlritecMultiCombox();
            this.goodsNameCombo.IsSelectAll = true;
            this.goodsNameCombo.Name = ResourceStrings.StringTable.GetString(15788);
            this.goodsNameCombo.Text = "";
            this.goodsNameCombo.Padding = new Padding(0);
            this.goodsNameCombo.Margin = new Padding(0);
            this.goodsNameCombo.Visible = false;
            this.AddGoodsColumn();
            // Completion draws only from the combo's current DataSource; OnSearchClick is raised
            // on completion.
            this.goodsNameCombo.AutoComplate = AutoComplateStyle.OnlyFetchInDatasource;
            this.goodsNameCombo.OnAutoComplate += new EventHandler(this.OnSearchClick);
            this.goodsNameCombo.buttonStyle = ButtonStyle.Detail;
            this.goodsNameCombo.OnButtonClick += new EventHandler(this.OnDetailClick);
            this.goodsNameCombo.MouseDoubleClick += new MouseEventHandler(this.OnDetailMouseDown);
            this.goodsNameCombo.OnTextChanged += new EventHandler(this.OnGoodsNameChanged);
            this.goodsNameCombo.OnSelectValue += new EventHandler(this.OnGoodsComboSelectValue);
            this.goodsNameCombo.PreviewKeyDown += new PreviewKeyDownEventHandler(this.OnGoodsComboPreviewKeyDown);
            // This Leave handler is the one OnGoodsComboSelectValue detaches for the length of a
            // selection.
            this.goodsNameCombo.Leave += new EventHandler(this._SpmcBt_leave);
		}

        #region 货物选项

        /// <summary>
		/// 项目名称回车键事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private void OnGoodsComboPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// Enter starts a search only when the combo has no rows to pick from; with rows
			// present, Enter is left to the combo's own selection.
			if (e.KeyCode == Keys.Return && (this.goodsNameCombo.DataSource == null || this.goodsNameCombo.DataSource.Rows.Count == 0))
			{
				SearchGoods();
			}
		}

        /// <summary>
        /// 项目名称改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public void _SpmcBt_leave(object sender, EventArgs e)
		{
			// Nothing is looked up while IsLicenseBlocked is true.
			if (!this.IsLicenseBlocked())
			{
                CustomStyleDataGrid grid = (CustomStyleDataGrid)this.goodsNameCombo.Parent;
				int rowindex = grid.CurrentCell.RowIndex;
                // The line for the current row is fetched before the empty-text check, and an
                // empty combo returns without any lookup.
                Dictionary<InvoiceItemField, string> spxx = this.invoice.GetSpxx(rowindex);
                if (this.goodsNameCombo.Text == "")
                {
                    return;
                }

                // The local query uses the raw text, while matching below uses the trimmed text.
                DataTable dataTable = this.QueryDataTable(this.goodsNameCombo.Text.ToString());
                string text = this.goodsNameCombo.Text.Trim();
                // Without local rows, the service is asked only when the line has no SPMC but does
                // have an SPDM; otherwise the line is left alone.
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    if (spxx == null)
                    {
                        return;
                    }
                    if (spxx[InvoiceItemField.SPMC] == null || spxx[InvoiceItemField.SPMC] == "")
                    {
                        if (spxx[InvoiceItemField.SPDM] == null || spxx[InvoiceItemField.SPDM] == "")
                        {
                            return;
                        }
                        else
                        {
                            string value = this.goodsNameCombo.Text;
                            object[] args = new object[4]
                            {
                                value,
                                "",
                                "",
                                false
                            };
                            // The service gets the typed text, two empty strings and false; a null
                            // result clears the combo text, and ShowSpmcSlv still receives that
                            // result.
                            object[] array = ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(15804), args);
                            if (array == null)
                            {
                                this.goodsNameCombo.Text = "";
                            }
                            this.ShowSpmcSlv(array);
                        }
                    }
                }
                else if (spxx[InvoiceItemField.SPMC] == null || spxx[InvoiceItemField.SPMC] == "")
                {
                    // First choice is a row whose name (key 2514) equals the trimmed text and
                    // whose key-3956 value is non-empty; its seven fields go straight to
                    // ShowSpmcSlv, in the order ApplySelectedGoods uses.
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        if (dataTable.Rows[i][ResourceStrings.StringTable.GetString(3956)].ToString() != "" && text == dataTable.Rows[i][ResourceStrings.StringTable.GetString(2514)].ToString())
                        {
                            object[] args = new object[7]
						{
							dataTable.Rows[i][ResourceStrings.StringTable.GetString(2514)],
							dataTable.Rows[i][ResourceStrings.StringTable.GetString(3844)],
							dataTable.Rows[i][ResourceStrings.StringTable.GetString(3956)],
							dataTable.Rows[i][ResourceStrings.StringTable.GetString(3968)],
							dataTable.Rows[i][ResourceStrings.StringTable.GetString(3980)],
							dataTable.Rows[i][ResourceStrings.StringTable.GetString(4008)],
							dataTable.Rows[i][ResourceStrings.StringTable.GetString(4028)]
						};
                            this.ShowSpmcSlv(args);
                            return;
                        }
                    }
                    object[] args5;
                    // No such row: if the first row's name equals the text, the service gets that
                    // name, an empty string, its key-3844 value and true; otherwise the bare text
                    // with false. Example: text "X" with one row named "X" whose key-3956 value is
                    // empty takes the first branch.
                    if (text == dataTable.Rows[0][ResourceStrings.StringTable.GetString(2514)].ToString())
                    {
                        object[] args2 = new object[4]
					{
						dataTable.Rows[0][ResourceStrings.StringTable.GetString(2514)],
						"",
						dataTable.Rows[0][ResourceStrings.StringTable.GetString(3844)],
						true
					};
                        args5 = ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(15804), args2);
                        if (args5 == null)
                        {
                            this.goodsNameCombo.Text = "";
                        }
                        this.ShowSpmcSlv(args5);
                    }
                    else
                    {
                        object[] args3 = new object[4]
					{
						text,
						"",
						"",
						false
					};
                        args5 = ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(15804), args3);
                        if (args5 == null)
                        {
                            this.goodsNameCombo.Text = "";
                        }
                        this.ShowSpmcSlv(args5);
                    }
                }
			}
		}

        /// <summary>
        /// 树选项的列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private void OnGoodsComboSelectValue(object sender, EventArgs e)
		{
			// Detaching Leave stops _SpmcBt_leave from running during this fill; the finally
			// re-attaches it even when the fill throws, and the catch shows the exception's
			// message, including KeyNotFoundException from a missing key.
			this.goodsNameCombo.Leave -= new EventHandler(this._SpmcBt_leave);
			try
			{
				Dictionary<string, string> dictionary = this.goodsNameCombo.SelectDict;
				// An entry with an empty key-3956 value, while not blocked, goes to the service
				// exactly like the Leave fallback; otherwise, including when blocked, the entry is
				// copied directly.
				if (dictionary[ResourceStrings.StringTable.GetString(3956)].ToString() == "" && !this.IsLicenseBlocked())
				{
                    object[] args = new object[4]
					{
						dictionary[ResourceStrings.StringTable.GetString(2514)],
						"",
						dictionary[ResourceStrings.StringTable.GetString(3844)],
						true
					};
                    object[] array = ServiceFactory.InvokePubService(ResourceStrings.StringTable.GetString(15804), args);
                    if (array == null)
                    {
                        this.goodsNameCombo.Text = "";
                    }
                    this.ShowSpmcSlv(array);
				}
				else
				{
                    this.ApplySelectedGoods(this.itemGrid, dictionary);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
                this.goodsNameCombo.Leave += new EventHandler(this._SpmcBt_leave);
			}
		}

        /// <summary>
		/// 增加商品信息
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="value"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplySelectedGoods(CustomStyleDataGrid grid, Dictionary<string, string> value)
		{
            // Seven fields are read by string-table key in a fixed order that matches the
            // DataTable branch of _SpmcBt_leave; a missing key throws KeyNotFoundException.
            object[] dat = new object[7]
			{
				value[ResourceStrings.StringTable.GetString(2514)],
				value[ResourceStrings.StringTable.GetString(3844)],
				value[ResourceStrings.StringTable.GetString(3956)],
				value[ResourceStrings.StringTable.GetString(3968)],
				value[ResourceStrings.StringTable.GetString(3980)],
				value[ResourceStrings.StringTable.GetString(4008)],
				value[ResourceStrings.StringTable.GetString(4028)]
			};
            this.ShowSpmcSlv(dat);

		}
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void AddGoodsColumn()
		{
			// A single 160-pixel column is added; ShowText uses key 2514, the same key the Leave
			// and select handlers read as the goods name.
			this.goodsNameCombo.Columns.Add(new AlritecMultiCombox.AlritecComboxColumn(ResourceStrings.StringTable.GetString(15864), ResourceStrings.StringTable.GetString(2514), 160));
			this.goodsNameCombo.ShowText = ResourceStrings.StringTable.GetString(2514);
			this.goodsNameCombo.DrawHead = true;
			this.goodsNameCombo.AutoIndex = 0;
		}
    }
}
