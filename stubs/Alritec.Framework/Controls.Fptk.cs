/*
 * Stand-in for the host platform's controls that the invoice-issuing plug-in (Fptk) uses
 * (Alritec.Framework.Plugin.Core.Controls), written for this project: plain WinForms controls
 * with the members the plug-in calls.
 * - AlritecMultiCombox: a combo box whose drop-down lists the rows of its DataSource table in the
 *   columns it is given; picking a row fills SelectDict (column name to value) and raises
 *   OnSelectValue; typing raises OnTextChanged and, as AutoComplate says, OnAutoComplate; Edit says
 *   whether the text can be typed.
 * - CustomStyleDataGrid: a DataGridView with a style name, a column-width event and Statistics,
 *   which shows the sums of the numeric columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Alritec.Framework.Plugin.Core.Controls
{
    public partial class BaseForm
    {
        /// <summary>Whether the form is on the screen.</summary>
        public bool HasShow()
        {
            return !IsDisposed && Visible;
        }
    }

    /// <summary>How the text of a multi-column combo box may be edited.</summary>
    public enum EditStyle
    {
        All,
        Editable,
        Basic,
        Advanced,
        AE,
        ComboBox,
        AutoCompleteComboList,
        SYSBTN,
        ReadOnly,
        NoEdit,
        UnEdit,
        CANTEDIT,
        Forbidden,
        Null
    }

    /// <summary>How a multi-column combo box completes typed text.</summary>
    public enum AutoComplateStyle
    {
        AutoComplate,
        HeadWork,
        ByLike,
        OnlyFetchInDatasource
    }

    /// <summary>The button beside a multi-column combo box.</summary>
    public enum ButtonStyle
    {
        DropDownList,
        ComboxButton,
        Select,
        Detail
    }

    /// <summary>The look of a grid.</summary>
    public enum CustomStyle
    {
        Default,
        InvoiceStyle,
        invWare,
        FullRowSelect,
        GridBox,
        Bordered,
        VerticalNoHorizontal,
        Office2007_Green,
        AutoGreen,
        Red
    }

    /// <summary>The host's settings dialog for the query server: ServerUrl, saved on OK.</summary>
    public class ArgsSetForm : BaseForm
    {
        public ArgsSetForm()
        {
            Text = "参数设置";
            ClientSize = new System.Drawing.Size(420, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            TextBox url = new TextBox { Name = "ServerUrl", Text = Util.PropertyUtil.GetValue("ServerUrl"), Dock = DockStyle.Top };
            Button ok = new Button { Name = "ok", Text = "确定", Dock = DockStyle.Bottom };
            ok.Click += (sender, e) =>
            {
                Util.PropertyUtil.SetValue("ServerUrl", url.Text.Trim());
                Util.PropertyUtil.Save();
                DialogResult = DialogResult.OK;
            };
            Controls.Add(url);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }

    public class AlritecCMB : ComboBox
    {
    }

    public class AlritecPIC : PictureBox
    {
    }

    public class AlritecTAB : TabControl
    {
    }

    public class AlritecCHK : CheckBox
    {
    }

    public class AlritecPRG : ProgressBar
    {
    }

    public class NoPasteText : TextBox
    {
        protected override void WndProc(ref Message m)
        {
            const int WM_PASTE = 0x0302;
            if (m.Msg != WM_PASTE)
            {
                base.WndProc(ref m);
            }
        }
    }

    public class AlritecMultiCombox : ComboBox
    {
        public class AlritecComboxColumn
        {
            public string HeaderText;
            public string Name;
            public int Width;

            public AlritecComboxColumn(string headerText, string name, int width)
            {
                HeaderText = headerText;
                Name = name;
                Width = width;
            }
        }

        DataTable dataSource;
        EditStyle edit = EditStyle.All;
        bool filling;

        public List<AlritecComboxColumn> Columns { get; } = new List<AlritecComboxColumn>();
        public bool DrawHead { get; set; } = true;
        public bool IsSelectAll { get; set; }
        public string ShowText { get; set; } = "";
        public ButtonStyle buttonStyle { get; set; }
        public AutoComplateStyle AutoComplate { get; set; }
        public int AutoIndex { get; set; }

        /// <summary>The picked row (column name to value); empty before a pick.</summary>
        public Dictionary<string, string> SelectDict { get; private set; } = new Dictionary<string, string>();

        public event EventHandler OnSelectValue;
        public event EventHandler OnAutoComplate;
        public event EventHandler OnButtonClick;
        public new event EventHandler OnTextChanged;

        public AlritecMultiCombox()
        {
            TextChanged += (sender, e) =>
            {
                if (filling)
                {
                    return;
                }
                OnTextChanged?.Invoke(this, e);
                if (Focused && AutoComplate != AutoComplateStyle.OnlyFetchInDatasource)
                {
                    OnAutoComplate?.Invoke(this, e);
                }
            };
            KeyPress += (sender, e) => e.Handled = e.Handled || Locked;
            DropDown += (sender, e) => OnButtonClick?.Invoke(this, e);
            SelectionChangeCommitted += (sender, e) => Pick(SelectedIndex);
        }

        public EditStyle Edit
        {
            get { return edit; }
            set { edit = value; }
        }

        /// <summary>The styles that refuse typing; the program still sets the text it shows.</summary>
        bool Locked => edit == EditStyle.ReadOnly || edit == EditStyle.NoEdit || edit == EditStyle.UnEdit
            || edit == EditStyle.CANTEDIT || edit == EditStyle.Forbidden;

        public bool ReadOnly
        {
            get { return !Enabled; }
            set { Enabled = !value; }
        }

        /// <summary>The rows offered in the drop-down, shown by Columns (all columns when none of them is in the table).</summary>
        public new DataTable DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                string text = Text;
                filling = true;
                Items.Clear();
                if (value != null)
                {
                    foreach (DataRow row in value.Rows)
                    {
                        Items.Add(Describe(row));
                    }
                }
                Text = text;
                filling = false;
            }
        }

        string Describe(DataRow row)
        {
            IEnumerable<string> names = Columns.Any(c => row.Table.Columns.Contains(c.Name))
                ? Columns.Select(c => c.Name).Where(n => row.Table.Columns.Contains(n))
                : row.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
            return string.Join("  ", names.Select(n => Convert.ToString(row[n], CultureInfo.InvariantCulture)));
        }

        void Pick(int index)
        {
            if (dataSource == null || index < 0 || index >= dataSource.Rows.Count)
            {
                return;
            }
            DataRow row = dataSource.Rows[index];
            SelectDict = row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => Convert.ToString(row[c], CultureInfo.InvariantCulture));
            OnSelectValue?.Invoke(this, EventArgs.Empty);
        }
    }

    public class CustomStyleDataGrid : DataGridView
    {
        public delegate void CSDGridColumnWidthChangedHandler(DataGridViewColumnEventArgs e);

        public event CSDGridColumnWidthChangedHandler CSDGridColumnWidthChanged;

        public CustomStyle GridStyle { get; set; }

        public void ColumnAdd(DataGridViewColumn column)
        {
            Columns.Add(column);
        }

        protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            CSDGridColumnWidthChanged?.Invoke(e);
        }

        /// <summary>Shows, over the owner, the sum of each column whose cells are all numbers.</summary>
        public void Statistics(Form owner)
        {
            StringBuilder text = new StringBuilder();
            foreach (DataGridViewColumn column in Columns)
            {
                decimal sum = 0;
                bool numeric = RowCount > 0;
                foreach (DataGridViewRow row in Rows)
                {
                    decimal value;
                    object cell = row.Cells[column.Index].Value;
                    if (cell == null || !decimal.TryParse(cell.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                    {
                        numeric = false;
                        break;
                    }
                    sum += value;
                }
                if (numeric)
                {
                    text.AppendLine(column.HeaderText + "：" + sum.ToString(CultureInfo.InvariantCulture));
                }
            }
            MessageBox.Show(owner, text.Length == 0 ? "没有可合计的数值列" : text.ToString(), "合计");
        }
    }
}
