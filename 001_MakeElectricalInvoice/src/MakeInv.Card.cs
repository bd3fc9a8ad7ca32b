/*
 * The helper-layer members the other pieces call and none held: each takes untyped arguments,
 * casts them and forwards them to one call, as those of MakeInv.Helpers.cs do. The card's members are
 * those the invoice-volume plug-in (007) calls for the same steps, and so are its checks of a
 * waiting volume (InvoiceHelper.IsEmptyBuffer, DownloadCommon.CheckRepeat); the card factory, its
 * state and the two invoice-kind rules are Tool's.
 */
using System;
using System.Collections.Generic;
using Alritec.FTaxBase;
using Alritec.Framework.MainForm.UpDown;
using Alritec.Framework.Plugin.Core.Registry;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using InvoiceVolume.Utilities;
using log4net;

namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        internal static object CreateTaxCard() => Tool.CreateTaxCard();

        internal static object GetStateInfo(object taxCard) => Tool.GetStateInfo(taxCard);

        /// <summary>Rule fourteen: the special and ordinary kinds (0, 2).</summary>
        internal static bool CheckToolRuleFourteen(int invType) => Tool.IsSupportedTypeCode(invType);

        /// <summary>Rule fifteen: the kinds with their own lock (11, 12, 41, 51).</summary>
        internal static bool CheckToolRuleFifteen(int invType) => Tool.IsSupportedRateCode(invType);

        internal static object GetQylx(object taxCard) => ((TaxCard)taxCard).QYLX;

        internal static object GetSoftVersion(object taxCard) => ((TaxCard)taxCard).SoftVersion;

        internal static int GetMachineNumber(object taxCard) => ((TaxCard)taxCard).Machine;

        internal static int GetCardRetCode(object taxCard) => ((TaxCard)taxCard).RetCode;

        internal static object GetErrCode(object taxCard) => ((TaxCard)taxCard).ErrCode;

        internal static object GetMessageInfo(object code) => MessageManager.GetMessageInfo((string)code);

        internal static object Get9BitHashTaxCode2(object taxCard) => ((TaxCard)taxCard).Get9BitHashTaxCode();

        internal static object GetCompressCode(object taxCard) => ((TaxCard)taxCard).CompressCode;

        internal static object GetRegionCode(object taxCard) => ((TaxCard)taxCard).RegionCode;

        internal static object GetInvControlNum2(object taxCard) => ((TaxCard)taxCard).GetInvControlNum();

        internal static object GetInvAuthorization(object taxCard) => ((TaxCard)taxCard).NInvGetAuthorization();

        internal static int GetInvTypeCount(object invTypes) => ((List<InvTypeInfo>)invTypes).Count;

        internal static object GetUnlockInvoice(object taxCard, int invType) => ((TaxCard)taxCard).NInvGetUnlockInvoice(invType);

        internal static int GetUnlockInvoiceKind(object unlockInvoice) => ((UnlockInvoice)unlockInvoice).Kind;

        internal static object GetUnlockInvoiceTypeCode(object unlockInvoice) => ((UnlockInvoice)unlockInvoice).TypeCode;

        internal static object GetUnlockInvoiceNumber(object unlockInvoice) => ((UnlockInvoice)unlockInvoice).Number;

        internal static int GetUnlockInvoiceCount(object unlockInvoice) => ((UnlockInvoice)unlockInvoice).Count;

        /// <summary>Writes the server's confirmation of the waiting volume of the kind to the card.</summary>
        internal static void WriteInvData(object taxCard, int invType, byte[] data, int length) => ((TaxCard)taxCard).NInvWirteConfirmResult(invType, data, length);

        /// <summary>Reads downloaded volume data into the card.</summary>
        internal static void ReadInvData(object taxCard, object deviceType, byte[] data, int length, int invType) => ((TaxCard)taxCard).InvRead((string)deviceType, data, length, invType);

        /// <summary>True when the buffer holds no waiting volume.</summary>
        internal static bool IsBufferErased(byte[] buffer) => InvoiceHelper.IsEmptyBuffer(buffer);

        internal static bool IsSameVolume(object first, object second) => DownloadCommon.CheckRepeat((InvVolumeApp)first, (InvVolumeApp)second);

        internal static int GetVolumeAppCount(object volumes) => ((List<InvVolumeApp>)volumes).Count;

        internal static byte IntToByte(object value) => Convert.ToByte(value);

        internal static ushort IntToUShort(object value) => Convert.ToUInt16(value);

        internal static int IntToInt(int value) => value;

        internal static uint ParseUInt(object value) => Convert.ToUInt32((string)value);

        internal static int ParseInt(object value) => Convert.ToInt32((string)value);

        internal static object ToBase64String(object bytes) => Convert.ToBase64String((byte[])bytes);

        /// <summary>The text's bytes in the platform's encoding (GBK).</summary>
        internal static object GetToolBytes(object text) => ToolUtil.GetBytes((string)text);

        internal static void LogDebug(object log, object message) => ((ILog)log).Debug(message);

        internal static object ConcatTwo(object first, object second) => string.Concat(first, second);

        internal static object ConcatFour(object first, object second, object third, object fourth) => string.Concat(first, second, third, fourth);

        internal static object ConcatObjects(object parts) => string.Concat((object[])parts);

        internal static int CompareStrings(object first, object second) => string.Compare((string)first, (string)second);

        internal static bool StartsWithText(object text, object value) => ((string)text).StartsWith((string)value);

        /// <summary>The folder the library is installed in.</summary>
        internal static object ReadInstallPath() => GetDirectoryOf(GetAssemblyLocation(GetExecutingAssembly()));

        internal static object InvokePubService(object id, object[] param) => ServiceFactory.InvokePubService((string)id, param);

        internal static object DownloadFPBySingle2(object service, object[] param) => ((PubService)service).DownloadFPBySingle2(param);

        internal static object UploadFPBySingle2(object service, object[] param) => ((PubService)service).UploadFPBySingle2(param);

        internal static object GetRegFileInfo(object name) => RegFileInfo.Read((string)name);

        internal static bool IsCheckedOk(object regFileInfo) => ((RegFileInfo)regFileInfo).IsChecked;

        internal static Register GetFileContent(object regFileInfo) => ((RegFileInfo)regFileInfo).Content;
    }
}
