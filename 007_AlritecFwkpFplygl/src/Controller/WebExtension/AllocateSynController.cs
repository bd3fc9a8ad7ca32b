/*
 * Offers to allocate one invoice volume automatically from the main machine before the allocation
 * window opens. Run asks the tax card for an unlocked volume, and InvoiceHelper.HaveAutoAllocate
 * decides from its buffer whether an allocation is needed. If one is, Run asks the user, calls
 * AllocateCommon.AllocateOneVolume, and shows either the allocated volume or the error. Run
 * catches nothing, so its exceptions reach the calling command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using log4net;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Command;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Framework.Plugin.Core.Res;
using System.Windows.Forms;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;
using Resources;

namespace Alritec.Fwkp.Fplygl.Controller.WebExtension
{
    /// <summary>
    /// Ζώ ‘¥”ΚΫη÷–“ά¥ΈΫχ––ΕχΟφ∑÷≈δµΡΡΘ Ϋ ‘¥Σ°Θ°
    /// </summary>
    public class AllocateSynController : AbstractCommand
    {
        private TaxCard taxCard;                                    //Υ°ΥΔΤςάύ

        private static readonly ILog LOG = LogUtil.GetLogger<AllocateSynController>();//»’÷ΨΥθ―”

        /// <summary>
        /// Φ”‘Ί “ έΙΙΉς ΐΓΘ
        /// </summary>
        public AllocateSynController()
        {
            taxCard = TaxCardFactory.CreateTaxCard();
        }

        /// <summary>
        /// R÷¥––
        /// </summary>
        public void Run()
        {
            // True means no prompt. A failed lookup with a non-zero RetCode also ends up true, so
            // the user is asked only when the lookup succeeded and HaveAutoAllocate returned
            // false.
            bool bRet = true;
            UnlockInvoice unInv = taxCard.NInvSearchUnlockFromMain(); 
            if (0 == taxCard.RetCode)
            {
                bRet = InvoiceHelper.HaveAutoAllocate(unInv.Buffer);
            }
            else
            {
                bRet = true;
            }

            if (!bRet)
            {
                if (DialogResult.Yes == MessageManager.ShowMsgBox("ISS00073", new string[] { StringTable.GetString(21802) }))
                {
                    List<InvVolumeApp> listModel = new List<InvVolumeApp>();
                    bool resFlg = false;
                    string resMsg = string.Empty;
                    InvVolumeApp model = new InvVolumeApp();
                    // resFlg tells where a failure came from: when it is set, the tax card's
                    // ErrCode is shown, otherwise the text in resMsg.
                    bool result = AllocateCommon.AllocateOneVolume(unInv, out resFlg, out resMsg);
                    if (result)
                    {
                        // Copies the unlocked volume into the row shown by InvInfoMsg; a Kind
                        // outside the byte range, or a Count outside the ushort range, makes
                        // Convert throw.
                        model.InvType = Convert.ToByte(unInv.Kind);
                        model.TypeCode = unInv.TypeCode;
                        model.HeadCode = Convert.ToUInt32(unInv.Number);
                        model.Number = Convert.ToUInt16(unInv.Count);
                        listModel.Add(model);
                        using (InvInfoMsg m_InvInfoMsg = new InvInfoMsg(OperationType.webExtensionAllocate))
                        {
                            m_InvInfoMsg.InsertInvVolume(listModel);
                            m_InvInfoMsg.ShowDialog();
                        }
                    }
                    else
                    {
                        if (resFlg)
                        {
                            MessageManager.ShowMsgBox(taxCard.ErrCode);
                        }
                        else
                        {
                            MessageManager.ShowMsgBox(resMsg);
                        }
                        
                    }
                }
            }
        }
    }
}
