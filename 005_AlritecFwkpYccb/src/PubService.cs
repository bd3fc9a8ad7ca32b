/*
 * Declares an empty command type with only a parameterless constructor and no behavior of its own.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using System.Windows.Forms;

using Alritec.Framework.MainForm;

namespace Alritec.Fwkp.Yccb
{
    public class PubService :AbstractCommand
    {
        public PubService()
        {
        }
    }
}
