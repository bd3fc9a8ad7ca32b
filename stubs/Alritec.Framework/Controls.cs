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
 * SplitContainer parent that holds the child. A ToolStrip's children may be its items
 * (ToolStripButton ...), a DataGridView's its columns (DataGridViewTextBoxColumn ...).
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Alritec.FTaxBase;

namespace Alritec.Framework.Plugin.Core.Controls
{
    public class BaseForm : Form
    {
        /// <summary>The program's one card (TaxCardFactory).</summary>
        protected TaxCard TaxCardInstance => TaxCardFactory.CreateTaxCard();
    }

    public class DockForm : BaseForm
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

        /// <summary>The control of that name in the layout; null when there is none of that type.</summary>
        public T GetControlByName<T>(string name) where T : class
        {
            Control[] found = Controls.Find(name, true);
            return found.Length == 0 ? FindItem(this, name) as T : found[0] as T;
        }

        static Control Create(XmlElement element)
        {
            string type = element.GetAttribute("Type");
            Type controlType = typeof(XmlComponentLoader).Assembly.GetType(typeof(XmlComponentLoader).Namespace + "." + type)
                ?? typeof(Control).Assembly.GetType("System.Windows.Forms." + type, true);
            Control control = (Control)Activator.CreateInstance(controlType);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (attribute.Name != "Type" && attribute.Name != "Panel")
                {
                    PropertyDescriptor property = TypeDescriptor.GetProperties(control)[attribute.Name];
                    property.SetValue(control, property.Converter.ConvertFromInvariantString(attribute.Value));
                }
            }
            foreach (XmlElement child in element.SelectNodes("Control"))
            {
                SplitContainer split = control as SplitContainer;
                if (!AddItem(control, child))
                {
                    (split == null ? control : child.GetAttribute("Panel") == "2" ? split.Panel2 : split.Panel1).Controls.Add(Create(child));
                }
            }
            return control;
        }
    }
}
