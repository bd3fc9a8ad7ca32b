/*
 * Reads new invoice volumes from a storage medium into the tax device and reports the result. The
 * constructor creates the tax card and loads the settings dictionary. Execute asks the user to
 * confirm, picks the medium and calls InvRead. It then shows up to three dialogs in turn: the
 * volumes read, a print format dialog for type 41 volumes, and a list of volumes that could not be
 * read. All errors are logged and passed to ExceptionHandler rather than thrown to the caller.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Alritec.Framework.Plugin.Core.Util;
using log4net;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Framework.Plugin.Core.Res;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.Form.Medium;
using InvoiceVolume.Utilities;

namespace Alritec.Fwkp.Fplygl.Controller.Medium
{
    /// <summary>
    /// Ϋΰ“ΕΕΝΩΊ÷Τ¿ύ
    /// </summary>
    public class MediumReadController
    {
        private TaxCard taxCard;                         //Υ°ΥΔΤςάύ∂‘œσ
        private Dictionary<string, object> invinfo;      //Ϋΰ“ΕΒΡ∆±…Δ–ΈΒΡœύΙΊ–≈œΔ

        private static readonly ILog LOG = LogUtil.GetLogger<MediumReadController>();//»’÷ΨΥθ―”


        /// <summary>
        /// Ζ«»ζ≤ΈΙΙΉς ΐ
        /// </summary>
        public MediumReadController()
        {
            taxCard = TaxCardFactory.CreateTaxCard();
            // Set to null first, so a failing QuerySettings leaves a defined value; the exception
            // is reported and the constructor still completes.
            invinfo = null;
            try
            {
                invinfo = InvoiceHelper.QuerySettings();
            }
            catch (BaseException e)
            {
                LOG.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
            catch (Exception e)//ΉήΜί≤ΩΆ≥≥ΐ―”
            {
                LOG.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
        }

        /// <summary>
        /// Ϋΰ“Ε
        /// </summary>
        public void Execute()
        {
            try
            {
                if (DialogResult.Yes == MessageManager.ShowMsgBox("INF000035"))
                {
                    List<InvVolumeApp> listModel = null;
                    List<InvStockRepeat> listRptModel = null;
                    // Filled from the ChooseMedium dialog when TBRegFlag is 1, otherwise with the
                    // fixed value "Invoice". Cancelling the dialog returns before anything is
                    // read.
                    string strDeviceType = string.Empty;

                    //ΆχΝζΤΫ ≤ΜΩ…“‘≤Έ’’Κ≈¬κΈΣΝψ
                    if (1 == taxCard.StateInfo.TBRegFlag) /*1==Ήή  ΐΨί*/
                    {
                        ChooseMedium m_ChooseMedium = new ChooseMedium(OperationType.mediumRead);
                        if (DialogResult.OK == m_ChooseMedium.ShowDialog())
                        {
                            strDeviceType = m_ChooseMedium.GetDeviceType();
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        strDeviceType = "Invoice";
                    }
                    // InvRead returns both lists at once. ReadNewInvStock holds the volumes taken
                    // in, and NoReadInvStock groups the refused ones, each group with its own
                    // ErrInfo rows.
                    InvReadReValue readRLValue = taxCard.InvRead(strDeviceType, null, 0, 0);
                    listModel = readRLValue.ReadNewInvStock;
                    listRptModel = readRLValue.NoReadInvStock;
                    // Flattens the ErrInfo rows of every group into one list; for example, two
                    // groups with 2 and 3 rows give 5 rows. A null NoReadInvStock leaves the list
                    // empty.
                    List<NoReadInvStock> ReadInvStock = new List<NoReadInvStock>();
                    if (listRptModel != null)
                    {
                        foreach (InvStockRepeat k in listRptModel)
                        {
                            foreach (NoReadInvStock i in k.ErrInfo)
                            {
                                ReadInvStock.Add(i);
                            }
                        }
                    }
                    // Return codes 0 and 510 both count as success here. Any other code shows
                    // ErrCode and skips the volume dialogs, but the unread list below is still
                    // shown.
                    if (taxCard.RetCode != 0 && taxCard.RetCode != 510)
                    {
                        MessageManager.ShowMsgBox(taxCard.ErrCode);
                    }
                    else if (listModel == null || listModel.Count == 0)
                    {
                        // Reached when the read succeeded but no new volume came back.
                        MessageManager.ShowMsgBox("INF000039");
                    }
                    else if (listModel.Count > 0)
                    {
                        //÷ς“ΣΆξ≥…¬κΆΖŒΣ ψœύœξœΗ–≈œΔ
                        InvInfoMsg frm = new InvInfoMsg(OperationType.mediumRead);
                        frm.InsertInvVolume(listModel);
                        frm.ShowDialog();

                        //“Σ«σ“”ΦύΤ§«ω”Ρ œΒΆ≥÷–…ηΌΤ§
                        List<InvVolumeApp> ListModel = InvoiceHelper.FilterByInvType(listModel, 41);
                        if (ListModel.Count > 0)
                        {
                            SetVolticketFormat m_InvInfoMsg = new SetVolticketFormat(ListModel, "VehicleInvPrint");
                            m_InvInfoMsg.ShowDialog();
                        }
                    }
                    // Independent of the branch above, so refused volumes are listed even when the
                    // read reported an error or found nothing new.
                    if (ReadInvStock.Count > 0)
                    {
                        InvErrMsg myFrm = new InvErrMsg();
                        myFrm.InsertData(ReadInvStock);
                        myFrm.ShowDialog();
                    }
                }
            }
            catch (BaseException e)
            {
                LOG.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
            catch (Exception e)//ΉήΜί≤ΩΆ≥≥ΐ―”
            {
                LOG.Error(e.Message);
                ExceptionHandler.HandleError(e);
            }
        }
    }
}
