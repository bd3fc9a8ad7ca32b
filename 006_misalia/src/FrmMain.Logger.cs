/*
 * Partial main form holding one logger shared by all instances.
 */
using System.Windows.Forms;
using System.Reflection;
using DevComponents.DotNetBar;
using log4net;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using System.Security.Permissions;

namespace misalia
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Reflection supplies the declaring type, so entries are logged under FrmMain's full type
        /// name.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
