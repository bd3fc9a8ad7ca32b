/*
 * Keeps a list of recipient addresses in a dialog whose controls come from an XML layout, with all
 * reads and writes going through one address store obtained from a factory. The constructor builds
 * the layout, looks up the named controls, wires their handlers and fills the grid from the store.
 * After each change made through the store, the whole grid is rebuilt from it. An edit panel is
 * shown or hidden by a toggle button. The caption of the state button acts as a mode flag: it
 * decides whether saving the panel adds a new entry or updates the one loaded from the grid. Text
 * fields are capped by byte count in the default code page, and picking a row stores it in a
 * static field and closes the dialog with DialogResult.Yes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Alritec.Fwkp.Fplygl.Factory;
using Alritec.Fwkp.Fplygl.Form.WebApply;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using WebApplyAddressStorage;

namespace Alritec.Fwkp.Fplygl.Form.WebApply
{
    /// <summary>
    /// Dock-style form whose child controls are not declared in code but fetched by name from the
    /// XML loader, so every control and column name used below must exist in that layout.
    /// </summary>
    public class WebApplyAddressList : DockForm
    {
        private IContainer components;
        protected XmlComponentLoader xmlComponentLoader1;
        private ToolStrip tsBase;
        private ToolStripButton tsbAdd;
        private ToolStripButton tsbDelete;
        private ToolStripButton tsbApply;
        private ToolStripButton tsbModify;
        private ToolStripButton tsbQuery;
        private ToolStripButton tsbExit;
        private AlritecPNL pnlShow;
        private AlritecTXT txt_receiverName;
        private AlritecTXT txt_cellphone;
        private AlritecTXT txt_landline;
        private AlritecTXT txt_postcode;
        private AlritecTXT txt_address;
        private AlritecRTX rtx_memo;
        private AlritecBTN btn_state;
        private AlritecBTN btn_clear;
        private Button btn_insert;
        private CustomStyleDataGrid dgv_addressInfo;
        private ILog logUtil;
        /// <summary>
        /// The one store instance behind every read and write; the grid is read-only and is only
        /// refilled from this store.
        /// </summary>
        private readonly IWebApplyAddressStore bllWebApplyAddressList;
        /// <summary>
        /// Snapshot of the grid row loaded for editing; btn_clear restores the fields from it in
        /// update mode, and btn_state passes it to the store when saving an update.
        /// </summary>
        private WebApplyAddressInfo addresser;
        /// <summary>
        /// Public and static, so it outlives the dialog; it holds the last row picked by
        /// double-click or the toolbar and keeps its old value when the dialog is closed without a
        /// pick.
        /// </summary>
        public static WebApplyAddressInfo outAddr = new WebApplyAddressInfo();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WebApplyAddressList()
        {
            // The logger is requested under the WebApplyInput type rather than this form's type.
            this.logUtil = LogUtil.GetLogger<WebApplyInput>();
            // The store implementation is resolved by the key "WebApplyAddressStore"; the key must
            // match a factory registration.
            this.bllWebApplyAddressList = BLLFactory.CreateInstant<IWebApplyAddressStore>("WebApplyAddressStore");
            this.addresser = new WebApplyAddressInfo();
            // Must run before the next lines, because btn_state, btn_insert and pnlShow stay null
            // until the loader has been queried.
            this.InitializeControls();
            // The captions double as state: btn_clear and btn_state compare them with the exact
            // same strings, so any change here must change those checks too.
            this.btn_state.Text = "新增";
            this.btn_insert.Text = "插入";
            // The edit panel starts hidden and appears only after one of the toggle paths sets the
            // insert caption to its save label.
            this.pnlShow.Visible = false;
            this.reloadDGVbyWebApplyAddressList();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates only the XML loader, which fills the whole form from the relative path
        /// Config\WebApplyAddress.xml; the dialog is a fixed-size 753×503 form with no minimize
        /// box.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]

        private void InitializeComponent()
        {
            this.xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            base.SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            this.xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            this.xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            this.xmlComponentLoader1.Name = "xmlComponentLoader1";
            this.xmlComponentLoader1.Size = new System.Drawing.Size(753, 503);
            this.xmlComponentLoader1.TabIndex = 5;
            this.xmlComponentLoader1.XMLPath = "Config\\WebApplyAddress.xml";
            // 
            // WebApplyAddressList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(753, 503);
            this.Controls.Add(this.xmlComponentLoader1);
            this.MinimizeBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "WebApplyAddressList";
            this.TabText = "WebApplyAddressList";
            this.Text = "地址薄列表";
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Builds the layout, then binds fields to the controls the loader created and hooks up
        /// their events. It must run once, before any handler can fire.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeControls()
        {
            this.InitializeComponent();
            // GetControlByName looks controls up by their XML names; a name missing from the
            // layout leaves the field unusable and breaks the event wiring below.
            this.tsBase = this.xmlComponentLoader1.GetControlByName<ToolStrip>("tsBase");
            this.tsbAdd = this.xmlComponentLoader1.GetControlByName<ToolStripButton>("tsbAdd");
            this.tsbDelete = this.xmlComponentLoader1.GetControlByName<ToolStripButton>("tsbDelete");
            this.tsbModify = this.xmlComponentLoader1.GetControlByName<ToolStripButton>("tsbModify");
            this.tsbQuery = this.xmlComponentLoader1.GetControlByName<ToolStripButton>("tsbQuery");
            this.tsbApply = this.xmlComponentLoader1.GetControlByName<ToolStripButton>("tsbApply");
            this.tsbExit = this.xmlComponentLoader1.GetControlByName<ToolStripButton>("tsbExit");
            //显示区panel
            this.pnlShow = this.xmlComponentLoader1.GetControlByName<AlritecPNL>("pnlShow");
            //收件人txt
            this.txt_receiverName = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("txt_receiverName");
            //手机号txt
            this.txt_cellphone = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("txt_cellphone");
            //座机号txt
            this.txt_landline = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("txt_landline");
            //邮政编码txt
            this.txt_postcode = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("txt_postcode");
            //地址txt
            this.txt_address = this.xmlComponentLoader1.GetControlByName<AlritecTXT>("txt_address");
            //备注rtb
            this.rtx_memo = this.xmlComponentLoader1.GetControlByName<AlritecRTX>("rtx_memo");
            //状态按钮
            this.btn_state = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btn_state");
            //清空按钮
            this.btn_clear = this.xmlComponentLoader1.GetControlByName<AlritecBTN>("btn_clear");
            //插入按钮
            this.btn_insert = this.xmlComponentLoader1.GetControlByName<Button>("btn_insert");
            //地址表列表
            this.dgv_addressInfo = this.xmlComponentLoader1.GetControlByName<CustomStyleDataGrid>("dgv_addressInfo");
            //添加事件
            this.tsbAdd.Click += new EventHandler(this.tsbQuery_Click);
            // Handlers are paired with buttons by what each handler does, which does not follow
            // the handler names; the comment above each handler states its action.
            this.tsbDelete.Click += new EventHandler(this.tsbExit_Click);
            this.tsbModify.Click += new EventHandler(this.tsbApply_Click);
            this.tsbQuery.Click += new EventHandler(this.tsbDelete_Click);
            this.tsbApply.Click += new EventHandler(this.tsbModify_Click);
            this.tsbExit.Click += new EventHandler(this.tsbAdd_Click);
            // btn_state saves the panel in the current mode, btn_clear resets it, and btn_insert
            // only toggles its visibility.
            this.btn_state.Click += new EventHandler(this.btn_state_Click);
            this.btn_clear.Click += new EventHandler(this.btn_clear_Click);
            this.btn_insert.Click += new EventHandler(this.btn_insert_Click);
            // Each text control gets two guards: KeyPress blocks typing at the byte cap, and
            // TextChanged trims text that arrives another way, such as pasting or assignment from
            // code.
            this.txt_receiverName.TextChanged += new EventHandler(this.txt_receiverName_TextChanged);
            this.txt_cellphone.TextChanged += new EventHandler(this.txt_cellphone_TextChanged);
            this.txt_landline.TextChanged += new EventHandler(this.txt_landline_TextChanged);
            this.txt_postcode.TextChanged += new EventHandler(this.txt_postcode_TextChanged);
            this.txt_address.TextChanged += new EventHandler(this.txt_address_TextChanged);
            this.rtx_memo.TextChanged += new EventHandler(this.rtx_memo_TextChanged);
            this.txt_receiverName.KeyPress += new KeyPressEventHandler(this.txt_receiverName_KeyPress);
            this.txt_cellphone.KeyPress += new KeyPressEventHandler(this.txt_cellphone_KeyPress);
            this.txt_landline.KeyPress += new KeyPressEventHandler(this.txt_landline_KeyPress);
            this.txt_postcode.KeyPress += new KeyPressEventHandler(this.txt_postcode_KeyPress);
            this.txt_address.KeyPress += new KeyPressEventHandler(this.txt_address_KeyPress);
            this.rtx_memo.KeyPress += new KeyPressEventHandler(this.rtx_memo_KeyPress);
            // Double-clicking a row is the main way to return an address to the caller.
            this.dgv_addressInfo.MouseDoubleClick += new MouseEventHandler(this.dgv_addressInfo_MouseDoubleClick);
            //dgv样式
            this.dgv_addressInfo.AllowUserToDeleteRows = false;
            this.dgv_addressInfo.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgv_addressInfo.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgv_addressInfo.ReadOnly = true;
            // These columns must already exist from the XML layout, because the grid has no
            // DataSource yet at this point; a missing column name makes the indexer return null.
            this.dgv_addressInfo.Columns["isDefault"].FillWeight = 10;
            this.dgv_addressInfo.Columns["receiverName"].FillWeight = 10;
            this.dgv_addressInfo.Columns["cellphone"].FillWeight = 13;
            this.dgv_addressInfo.Columns["landline"].FillWeight = 13;
            this.dgv_addressInfo.Columns["postcode"].FillWeight = 10;
            this.dgv_addressInfo.Columns["address"].FillWeight = 24;
            this.dgv_addressInfo.Columns["memo"].FillWeight = 20;
            this.tsbAdd.Margin = new Padding(20, 1, 0, 2);
            // The margin is set before the shared toolbar style is applied.
            ControlStyleUtil.SetToolStripStyle(this.tsBase);
        }

        #region 事件

        //txt_address内容修改事件方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txt_address_TextChanged(object sender, EventArgs e)
        {
            int length = 0;
            // Measures the text in the system default code page, so the 200-byte cap is in that
            // encoding's bytes, not in characters.
            byte[] bytes = Encoding.Default.GetBytes(this.txt_address.Text);
            if (bytes.Length > 200)
            {
                // i counts bytes and j counts characters. Each character counts the bytes it takes
                // in the default code page.
                int j = 0;
                int i = 0;
                for (; i < 200; j++)
                {
                    int charBytes = Encoding.Default.GetByteCount(this.txt_address.Text.Substring(j, 1));
                    if (charBytes > 1)
                    {
                        // A character that would end past byte 200 stops the scan before it. For
                        // example, with two-byte characters, "a" followed by 100 such characters
                        // gives 201 bytes: after "a" and 99 characters i is 199, the next
                        // character breaks, and length is 199. With "ab" followed by 100
                        // characters, i reaches exactly 200 and length is 200.
                        if (i + charBytes > 200)
                            break;
                        i += charBytes;
                    }
                    else
                    {
                        i++;
                    }
                }
                length = i;
            }
            else
            {
                length = bytes.Length;
            }
            // Keeps only the first length bytes of the encoded text.
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++)
            {
                b[i] = bytes[i];
            }
            // Decoding the shortened bytes gives text within the cap, so any further pass through
            // this handler takes the else branch and writes back the same text.
            this.txt_address.Text = Encoding.Default.GetString(b);
        }
        //txt_receiverName内容修改事件方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txt_receiverName_TextChanged(object sender, EventArgs e)
        {
            int length = 0;
            // Same byte-cap trimming as the address handler, with a 50-byte cap; a two-byte
            // character starting at byte 49 is dropped.
            byte[] bytes = Encoding.Default.GetBytes(this.txt_receiverName.Text);
            if (bytes.Length > 50)
            {
                int j = 0;
                int i = 0;
                for (; i < 50; j++)
                {
                    int charBytes = Encoding.Default.GetByteCount(this.txt_receiverName.Text.Substring(j, 1));
                    if (charBytes > 1)
                    {
                        if (i + charBytes > 50)
                            break;
                        i += charBytes;
                    }
                    else
                    {
                        i++;
                    }
                }
                length = i;
            }
            else
            {
                length = bytes.Length;
            }
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++)
            {
                b[i] = bytes[i];
            }
            this.txt_receiverName.Text = Encoding.Default.GetString(b);
        }
        //txt_postcode内容修改事件方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txt_postcode_TextChanged(object sender, EventArgs e)
        {
            int length = 0;
            // Same trimming with a 10-byte cap; a two-byte character starting at byte 9 is
            // dropped.
            byte[] bytes = Encoding.Default.GetBytes(this.txt_postcode.Text);
            if (bytes.Length > 10)
            {
                int j = 0;
                int i = 0;
                for (; i < 10; j++)
                {
                    int charBytes = Encoding.Default.GetByteCount(this.txt_postcode.Text.Substring(j, 1));
                    if (charBytes > 1)
                    {
                        if (i + charBytes > 10)
                            break;
                        i += charBytes;
                    }
                    else
                    {
                        i++;
                    }
                }
                length = i;
            }
            else
            {
                length = bytes.Length;
            }
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++)
            {
                b[i] = bytes[i];
            }
            this.txt_postcode.Text = Encoding.Default.GetString(b);
        }
        //txt_landline内容修改事件方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txt_landline_TextChanged(object sender, EventArgs e)
        {
            int length = 0;
            // Same trimming with a 20-byte cap; a two-byte character starting at byte 19 is
            // dropped.
            byte[] bytes = Encoding.Default.GetBytes(this.txt_landline.Text);
            if (bytes.Length > 20)
            {
                int j = 0;
                int i = 0;
                for (; i < 20; j++)
                {
                    int charBytes = Encoding.Default.GetByteCount(this.txt_landline.Text.Substring(j, 1));
                    if (charBytes > 1)
                    {
                        if (i + charBytes > 20)
                            break;
                        i += charBytes;
                    }
                    else
                    {
                        i++;
                    }
                }
                length = i;
            }
            else
            {
                length = bytes.Length;
            }
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++)
            {
                b[i] = bytes[i];
            }
            this.txt_landline.Text = Encoding.Default.GetString(b);
        }
        //txt_cellphone内容修改事件方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txt_cellphone_TextChanged(object sender, EventArgs e)
        {
            int length = 0;
            // Same trimming with a 20-byte cap; a two-byte character starting at byte 19 is
            // dropped.
            byte[] bytes = Encoding.Default.GetBytes(this.txt_cellphone.Text);
            if (bytes.Length > 20)
            {
                int j = 0;
                int i = 0;
                for (; i < 20; j++)
                {
                    int charBytes = Encoding.Default.GetByteCount(this.txt_cellphone.Text.Substring(j, 1));
                    if (charBytes > 1)
                    {
                        if (i + charBytes > 20)
                            break;
                        i += charBytes;
                    }
                    else
                    {
                        i++;
                    }
                }
                length = i;
            }
            else
            {
                length = bytes.Length;
            }
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++)
            {
                b[i] = bytes[i];
            }
            this.txt_cellphone.Text = Encoding.Default.GetString(b);
        }
        //rtx_memo内容修改事件方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void rtx_memo_TextChanged(object sender, EventArgs e)
        {
            // The caret position is saved first because assigning Text resets it. Only the memo
            // restores the caret; the single-line boxes do not.
            int selectStart = this.rtx_memo.SelectionStart;
            int length = 0;
            // Same trimming as the address field, with a 200-byte cap; a two-byte character
            // starting at byte 199 is dropped.
            byte[] bytes = Encoding.Default.GetBytes(this.rtx_memo.Text);
            if (bytes.Length > 200)
            {
                int j = 0;
                int i = 0;
                for (; i < 200; j++)
                {
                    int charBytes = Encoding.Default.GetByteCount(this.rtx_memo.Text.Substring(j, 1));
                    if (charBytes > 1)
                    {
                        if (i + charBytes > 200)
                            break;
                        i += charBytes;
                    }
                    else
                    {
                        i++;
                    }
                }
                length = i;
            }
            else
            {
                length = bytes.Length;
            }
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++)
            {
                b[i] = bytes[i];
            }
            this.rtx_memo.Text = Encoding.Default.GetString(b);
            // Puts the caret back at its old position with an empty selection.
            this.rtx_memo.Select(selectStart, 0);
        }
        //rtx_memo内容key_press方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void rtx_memo_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Backspace always passes, so a field at or above its cap can still be shortened.
            if (e.KeyChar.ToString().Equals("\b"))
            {
                e.Handled = false;
                return;
            }
            // At or over 200 bytes, a key is swallowed only when nothing is selected. Typing over
            // a selection replaces it, so the key is allowed and TextChanged trims any overflow.
            if (Encoding.Default.GetBytes(this.rtx_memo.Text).Length >= 200)
            {
                if (Encoding.Default.GetBytes(this.rtx_memo.SelectedText).Length <= 0)
                {
                    e.Handled = true;
                }
            }
        }
        //txt_address内容改变时限制文本长度方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txt_address_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Same rule as the memo: backspace always passes, and at 200 bytes or more a key is
            // blocked unless text is selected.
            if (e.KeyChar.ToString().Equals("\b"))
            {
                e.Handled = false;
                return;
            }
            if (Encoding.Default.GetBytes(this.txt_address.Text).Length >= 200)
            {
                if (Encoding.Default.GetBytes(this.txt_address.SelectedText).Length <= 0)
                {
                    e.Handled = true;
                }
            }
        }
        //txt_postcode内容改变时限制文本长度方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txt_postcode_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString().Equals("\b"))
            {
                e.Handled = false;
                return;
            }
            // Same rule with a 10-byte cap.
            if (Encoding.Default.GetBytes(this.txt_postcode.Text).Length >= 10)
            {
                if (Encoding.Default.GetBytes(this.txt_postcode.SelectedText).Length <= 0)
                {
                    e.Handled = true;
                }
            }
        }
        //txt_landline内容改变时限制文本长度方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txt_landline_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString().Equals("\b"))
            {
                e.Handled = false;
                return;
            }
            // Same rule with a 20-byte cap.
            if (Encoding.Default.GetBytes(this.txt_landline.Text).Length >= 20)
            {
                if (Encoding.Default.GetBytes(this.txt_landline.SelectedText).Length <= 0)
                {
                    e.Handled = true;
                }
            }
        }
        //txt_cellphone内容改变时限制文本长度方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txt_cellphone_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString().Equals("\b"))
            {
                e.Handled = false;
                return;
            }
            // Same rule with a 20-byte cap.
            if (Encoding.Default.GetBytes(this.txt_cellphone.Text).Length >= 20)
            {
                if (Encoding.Default.GetBytes(this.txt_cellphone.SelectedText).Length <= 0)
                {
                    e.Handled = true;
                }
            }
        }
        //txt_receiverName内容改变时限制文本长度方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void txt_receiverName_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString().Equals("\b"))
            {
                e.Handled = false;
                return;
            }
            // Same rule with a 50-byte cap.
            if (Encoding.Default.GetBytes(this.txt_receiverName.Text).Length >= 50)
            {
                if (Encoding.Default.GetBytes(this.txt_receiverName.SelectedText).Length <= 0)
                {
                    e.Handled = true;
                }
            }
        }
        //关闭窗口
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tsbAdd_Click(object sender, EventArgs e)
        {
            // Closes without setting DialogResult or touching outAddr.
            this.Close();
        }
        //输出选中的地址并关闭窗口
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tsbDelete_Click(object sender, EventArgs e)
        {
            // Without this guard, getAddressFromDgv would index an empty SelectedRows collection.
            if (!this.chkSelection())
            {
                return;
            }

            // Reuses the double-click path. Both arguments are null, which that handler never
            // reads.
            this.dgv_addressInfo_MouseDoubleClick(null, null);
        }
        //将选中的地址信息转入预览面板进行修改
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tsbApply_Click(object sender, EventArgs e)
        {
            // Puts the panel into update mode and fills it from the selected row.
            if (!this.chkSelection())
            {
                return;
            }

            if (this.btn_insert.Text.Equals("插入"))
            {
                btn_insert.Text = "保存";
                this.pnlShow.Visible = true;
            }
            this.getAddressListState("更新");
            //将选中地址信息转入预览面板
            this.addresser = this.getAddressFromDgv();
            // Each assignment raises the field's TextChanged handler, which trims the value to the
            // field's byte cap.
            this.txt_receiverName.Text = addresser.receiverName;
            this.txt_address.Text = addresser.address;
            this.txt_cellphone.Text = addresser.cellphone;
            this.txt_landline.Text = addresser.landline;
            this.txt_postcode.Text = addresser.postcode;
            this.rtx_memo.Text = addresser.memo;
        }
        //用选中的地址更新当前地址
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tsbModify_Click(object sender, EventArgs e)
        {
            if (!this.chkSelection())
            {
                return;
            }

            // The store's current address and the selected row are both handed to Update, and then
            // the grid is rebuilt to show the result.
            WebApplyAddressInfo currentAddress = this.bllWebApplyAddressList.GetAddress();
            WebApplyAddressInfo selectedAddress = this.getAddressFromDgv();
            this.bllWebApplyAddressList.Update(currentAddress, selectedAddress);
            this.reloadDGVbyWebApplyAddressList();
        }
        //切换为新增模式预览面板
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tsbQuery_Click(object sender, EventArgs e)
        {
            // Switches the mode flag to add and shows the panel; any text already in the fields
            // stays.
            this.getAddressListState("新增");
            if (btn_insert.Text.Equals("插入"))
            {
                btn_insert.Text = "保存";
                this.pnlShow.Visible = true;
            }
        }
        //删除选中的地址记录
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tsbExit_Click(object sender, EventArgs e)
        {
            if (!this.chkSelection())
            {
                return;
            }

            //删除选中列记录
            WebApplyAddressInfo tempAddress = getAddressFromDgv();
            // A copy of the selected row is passed to the store's Remove, and the grid is then
            // rebuilt from the store.
            bool flag = this.bllWebApplyAddressList.Remove(tempAddress);
            //刷新DataGridView
            this.reloadDGVbyWebApplyAddressList();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_insert_Click(object sender, EventArgs e)
        {
            // Plain toggle: the save caption means the panel is open, and the insert caption means
            // it is hidden. No data is saved here.
            if (this.btn_insert.Text.Equals("插入"))
            {
                btn_insert.Text = "保存";
                this.pnlShow.Visible = true;
            }
            else if (this.btn_insert.Text.Equals("保存"))
            {
                btn_insert.Text = "插入";
                this.pnlShow.Visible = false;
            }
        }
        //清空窗口点击事件
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_clear_Click(object sender, EventArgs e)
        {
            // In add mode the fields are emptied. In update mode they revert to the snapshot taken
            // when the row was loaded.
            if (this.btn_state.Text.Equals("新增"))
            {
                this.txt_receiverName.Text = string.Empty;
                this.txt_address.Text = string.Empty;
                this.txt_cellphone.Text = string.Empty;
                this.txt_landline.Text = string.Empty;
                this.txt_postcode.Text = string.Empty;
                this.rtx_memo.Text = string.Empty;
            }
            else if (this.btn_state.Text.Equals("更新"))
            {
                this.txt_receiverName.Text = this.addresser.receiverName;
                this.txt_address.Text = this.addresser.address;
                this.txt_cellphone.Text = this.addresser.cellphone;
                this.txt_landline.Text = this.addresser.landline;
                this.txt_postcode.Text = this.addresser.postcode;
                this.rtx_memo.Text = this.addresser.memo;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_state_Click(object sender, EventArgs e)
        {
            WebApplyAddressInfo insertAddress;
            // The required fields are checked first; on failure a message is shown and nothing
            // reaches the store.
            if (!this.inputChk())
            {
                return;
            }

            if (this.btn_state.Text.Equals("新增"))
            {
                insertAddress = this.getInsertInfo();
                // If the store cannot add the entered address, a message asks for complete details
                // and the method returns with the fields left as typed.
                if (!this.bllWebApplyAddressList.Add(insertAddress))
                {
                    MessageManager.ShowMsgBox("请完整填写单位信息！");
                    return;
                }
                //验证通过，进行插入操作
                this.bllWebApplyAddressList.SetConfirmed(insertAddress, (this.dgv_addressInfo.Rows.Count > 0) ? false : (true));
            }
            else
            {
                if (this.btn_state.Text.Equals("更新"))
                {
                    insertAddress = this.getInsertInfo();
                    if (!this.bllWebApplyAddressList.Remove(this.addresser))
                    {
                        MessageManager.ShowMsgBox("请完整填写单位信息！");
                        return;
                    }
                    //验证通过，进行更新操作
                    this.bllWebApplyAddressList.Add(insertAddress);
                    this.bllWebApplyAddressList.SetConfirmed(insertAddress, false);
                }
            }
                
            // Runs after either mode's save: the fields are emptied and the grid is refilled. The
            // mode caption is left as it was.
            this.txt_receiverName.Text = string.Empty;
            this.txt_address.Text = string.Empty;
            this.txt_cellphone.Text = string.Empty;
            this.txt_landline.Text = string.Empty;
            this.txt_postcode.Text = string.Empty;
            this.rtx_memo.Text = string.Empty;
            this.reloadDGVbyWebApplyAddressList();
        }
        #endregion

        //输出选中的地址信息对象
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void dgv_addressInfo_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Copies the selected row into the static field and closes the dialog with
            // DialogResult.Yes.
            WebApplyAddressList.outAddr = getAddressFromDgv();
            this.DialogResult = DialogResult.Yes;
            this.Close();
        }

        //对行点击做是否有行被选中检验
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool chkSelection()
        {
            // Shared guard for the toolbar actions that act on a row; it shows a prompt and
            // returns false when no row is selected.
            if (!(this.dgv_addressInfo.SelectedRows.Count > 0))
            {
                MessageManager.ShowMsgBox("请选择收件人信息");
                return false;
            }
            return true;
        }
        //切换btn_state按钮状态方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getAddressListState(string state)
        {
            // Always leaves the panel visible with the save caption on btn_insert, whatever state
            // it was in before.
            this.btn_state.Text = state;
            this.btn_insert.Text = "保存";
            this.pnlShow.Visible = true;
        }
        //刷新DataGridView的方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void reloadDGVbyWebApplyAddressList()
        {
            List<WebApplyAddressInfo> resultAddresserList = new List<WebApplyAddressInfo>();
            List<bool> defaultIsZero = new List<bool>(); 
            // The store fills two parallel lists; defaultIsZero[i] is read for row i, so both
            // lists must have the same length.
            bllWebApplyAddressList.GetAllAddresses(out resultAddresserList, out defaultIsZero);
            DataTable resultAddress = new DataTable();
            // These column names are used both by the FillWeight settings and by the cell lookups
            // in getAddressFromDgv, so they must match those names.
            resultAddress.Columns.Add("isDefault", typeof(string));
            resultAddress.Columns.Add("receiverName", typeof(string));
            resultAddress.Columns.Add("address", typeof(string));
            resultAddress.Columns.Add("cellphone", typeof(string));
            resultAddress.Columns.Add("landline", typeof(string));
            resultAddress.Columns.Add("postcode", typeof(string));
            resultAddress.Columns.Add("memo", typeof(string));

            // A null or empty result still binds a table with columns, which clears the grid.
            if ((resultAddresserList != null) && resultAddresserList.Count > 0)
            {
                for (int i = 0; i < resultAddresserList.Count; i++)
                {
                    DataRow newRow = resultAddress.NewRow();
                    // A true flag shows a check mark in the first column; false leaves it blank.
                    newRow["isDefault"] = (defaultIsZero[i]) ? "√" : string.Empty;
                    newRow["receiverName"] = resultAddresserList[i].receiverName;
                    newRow["address"] = resultAddresserList[i].address;
                    newRow["cellphone"] = resultAddresserList[i].cellphone;
                    newRow["landline"] = resultAddresserList[i].landline;
                    newRow["postcode"] = resultAddresserList[i].postcode;
                    newRow["memo"] = resultAddresserList[i].memo;
                    resultAddress.Rows.Add(newRow);
                }
            }

            // Replacing the DataSource rebuilds all rows, so any earlier selection is not kept.
            this.dgv_addressInfo.DataSource = resultAddress;
        }

        //插入时内容验证
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool inputChk()
        {
            // Name, cellphone and address are required and checked in that order; only the first
            // empty one is reported. Landline, postcode and memo may be empty.
            if (this.txt_receiverName.Text.Equals(string.Empty))
            {
                MessageManager.ShowMsgBox("收件人信息", new string[] { "单位信息不能为空", string.Empty });
                return false;
            }
            if (this.txt_cellphone.Text.Equals(string.Empty))
            {
                MessageManager.ShowMsgBox("收件人信息", new string[] { "电话号码不能为空", string.Empty });
                return false;
            }
            if (this.txt_address.Text.Equals(string.Empty))
            {
                MessageManager.ShowMsgBox("收件人信息", new string[] { "地址不能为空", string.Empty });
                return false;
            }
            return true;
        }

        //从dgv获得选择的地址信息
        [MethodImpl(MethodImplOptions.NoInlining)]
        private WebApplyAddressInfo getAddressFromDgv()
        {
            // Precondition: at least one selected row. Only the first selected row is read; with
            // FullRowSelect this is a whole row.
            DataGridViewRow result = this.dgv_addressInfo.SelectedRows[0];
            WebApplyAddressInfo resultAddress = new WebApplyAddressInfo();
            // Each cell's value is converted with ToString, so every field of the result is a
            // string.
            resultAddress.receiverName = result.Cells["receiverName"].Value.ToString();
            resultAddress.address = result.Cells["address"].Value.ToString();
            resultAddress.cellphone = result.Cells["cellphone"].Value.ToString();
            resultAddress.landline = result.Cells["landline"].Value.ToString();
            resultAddress.postcode = result.Cells["postcode"].Value.ToString();
            resultAddress.memo = result.Cells["memo"].Value.ToString();
            return resultAddress;
        }
        //从txt获取插入的地址信息
        [MethodImpl(MethodImplOptions.NoInlining)]
        private WebApplyAddressInfo getInsertInfo()
        {
            // Builds a new address from the current panel text, which the TextChanged handlers
            // have already trimmed to each field's byte cap.
            WebApplyAddressInfo insertInfoAddress = new WebApplyAddressInfo();
            insertInfoAddress.receiverName = this.txt_receiverName.Text;
            insertInfoAddress.address = this.txt_address.Text;
            insertInfoAddress.cellphone = this.txt_cellphone.Text;
            insertInfoAddress.landline = this.txt_landline.Text;
            insertInfoAddress.postcode = this.txt_postcode.Text;
            insertInfoAddress.memo = this.rtx_memo.Text;
            return insertInfoAddress;
        }
    }
}
