/*
 * A command that resets account data through a new Config, then shows the shared ParaSetForm
 * instance as a centred, taskbar-visible modal dialog.
 */
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Fwkp.Xtsz.Common;
using Alritec.Fwkp.Xtsz.Forms;

namespace Alritec.Fwkp.Xtsz
{
    public sealed class ParaSetEntry : AbstractCommand
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void RunCommand()
        {
            Config config = new Config();
            // The reset runs before the form is fetched and shown, so the dialog opens after the
            // account data has been cleared.
            config.ResetAccountData();
            ParaSetForm frm = ParaSetForm.GetInstance();
            frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            frm.ShowInTaskbar = true;
            // Marks this opening as not the initial-setup case before the form is shown.
            frm.IsInitialFormFlag = false;
            frm.ShowDialog();
        }
    }
}
