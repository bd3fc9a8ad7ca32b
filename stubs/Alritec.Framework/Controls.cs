/*
 * Stand-in for the host platform's forms and controls (Alritec.Framework.Plugin.Core.Controls),
 * written for this project: plain WinForms subclasses, and XmlComponentLoader, which builds its
 * controls from the layout file named by XMLPath (relative to the program folder) as soon as the
 * path is set. Layout file:
 *   <Layout>
 *     <Control Type="TabControlEx" Name=".." Location="x, y" Size="w, h" [any other property]>
 *       <Control .../>  children
 *     </Control>
 *   </Layout>
 * Type is a class of this namespace or of System.Windows.Forms; every other attribute sets the
 * property of that name from its invariant text form, but for Panel="1|2": the panel of the
 * SplitContainer parent that holds the child. A tool-strip item (ToolStripButton ...) is added to
 * the items of its ToolStrip, or to the drop-down of its drop-down parent item. A grid (DataGridView)
 * takes its columns from <Column Name=".." HeaderText=".." DataPropertyName=".." [Type=".."]/>
 * children (DataGridViewTextBoxColumn unless Type says otherwise), or from Control children of a
 * column type (DataGridViewTextBoxColumn ...). GetControlByName finds controls, tool-strip items
 * and grid columns alike.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Alritec.FTaxBase;

namespace Alritec.Framework.Plugin.Core.Controls
{
    public partial class BaseForm : Form
    {
        /// <summary>The program's one card (TaxCardFactory).</summary>
        protected TaxCard TaxCardInstance => TaxCardFactory.CreateTaxCard();
    }

    public partial class DockForm : BaseForm
    {
        public string TabText { get; set; }
    }

    public class TabControlPwSkin : TabControl
    {
        public Color TabColor { get; set; }

        /// <summary>Owner-drawn tabs (DrawMode OwnerDrawFixed): each tab's text on TabColor.</summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            using (Brush back = new SolidBrush(TabColor))
            {
                e.Graphics.FillRectangle(back, e.Bounds);
            }
            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, Font, e.Bounds, ForeColor);
            base.OnDrawItem(e);
        }
    }

    public class ButtonPw : Button
    {
    }

    public class AlritecBTN : Button
    {
    }

    public class AlritecTXT : TextBox
    {
    }

    public class AlritecRDO : RadioButton
    {
    }

    public class AlritecSPL : SplitContainer
    {
    }

    public class TabControlEx : TabControl
    {
    }

    public class TabPageEx : TabPage
    {
    }

    public class AlritecLBL : Label
    {
    }

    public class AlritecPNL : Panel
    {
    }

    public class AlritecRTX : RichTextBox
    {
    }

    public partial class XmlComponentLoader : Panel
    {
        string xmlPath;

        public string XMLPath
        {
            get { return xmlPath; }
            set
            {
                xmlPath = value;
                Controls.Clear();
                XmlDocument layout = new XmlDocument();
                layout.Load(Path.Combine(Application.StartupPath, value));
                foreach (XmlElement element in layout.DocumentElement.SelectNodes("Control"))
                {
                    Controls.Add(Create(element));
                }
            }
        }

        /// <summary>The control or tool-strip item of that name in the layout; null when there is none of that type.</summary>
        public T GetControlByName<T>(string name) where T : class
        {
            Control[] found = Controls.Find(name, true);
            if (found.Length > 0)
            {
                return found[0] as T;
            }
            foreach (ToolStrip strip in Strips(this))
            {
                ToolStripItem item = Find(strip.Items, name);
                if (item != null)
                {
                    return item as T;
                }
            }
            foreach (DataGridView grid in Descendants(this).OfType<DataGridView>())
            {
                if (grid.Columns.Contains(name))
                {
                    return grid.Columns[name] as T;
                }
            }
            return null;
        }

        /// <summary>The item of that name among the items and their drop-down items, depth first.</summary>
        static ToolStripItem Find(ToolStripItemCollection items, string name)
        {
            foreach (ToolStripItem item in items)
            {
                ToolStripItem found = item.Name == name ? item : item is ToolStripDropDownItem ? Find(((ToolStripDropDownItem)item).DropDownItems, name) : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in Descendants(child))
                {
                    yield return grandchild;
                }
            }
        }

        static IEnumerable<ToolStrip> Strips(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is ToolStrip)
                {
                    yield return (ToolStrip)child;
                }
                foreach (ToolStrip strip in Strips(child))
                {
                    yield return strip;
                }
            }
        }

        static Control Create(XmlElement element)
        {
            Control control = (Control)Make(element);
            foreach (XmlElement column in element.SelectNodes("Column"))
            {
                ((DataGridView)control).Columns.Add((DataGridViewColumn)Make(column));
            }
            foreach (XmlElement child in element.SelectNodes("Control"))
            {
                object made = Make(child);
                if (made is ToolStripItem)
                {
                    ((ToolStrip)control).Items.Add(Item((ToolStripItem)made, child));
                    continue;
                }
                if (made is DataGridViewColumn)
                {
                    ((DataGridView)control).Columns.Add((DataGridViewColumn)made);
                    continue;
                }
                SplitContainer split = control as SplitContainer;
                (split == null ? control : child.GetAttribute("Panel") == "2" ? split.Panel2 : split.Panel1).Controls.Add(Create(child));
            }
            return control;
        }

        /// <summary>The tool-strip item with its drop-down items.</summary>
        static ToolStripItem Item(ToolStripItem item, XmlElement element)
        {
            foreach (XmlElement child in element.SelectNodes("Control"))
            {
                ((ToolStripDropDownItem)item).DropDownItems.Add(Item((ToolStripItem)Make(child), child));
            }
            return item;
        }

        static object Make(XmlElement element)
        {
            string type = element.GetAttribute("Type");
            if (type == "" && element.Name == "Column")
            {
                type = "DataGridViewTextBoxColumn";
            }
            Type controlType = typeof(XmlComponentLoader).Assembly.GetType(typeof(XmlComponentLoader).Namespace + "." + type)
                ?? typeof(Control).Assembly.GetType("System.Windows.Forms." + type, true);
            object made = Activator.CreateInstance(controlType);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (attribute.Name != "Type" && attribute.Name != "Panel")
                {
                    PropertyDescriptor property = TypeDescriptor.GetProperties(made)[attribute.Name];
                    property.SetValue(made, property.PropertyType == typeof(string) ? attribute.Value : property.Converter.ConvertFromInvariantString(attribute.Value));
                }
            }
            return made;
        }
    }
}
