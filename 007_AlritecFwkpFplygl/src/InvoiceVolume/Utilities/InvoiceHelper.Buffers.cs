/*
 * The checks callers make on a card's volume buffer (UnlockInvoice.Buffer) before they act on a
 * waiting volume: each answers whether the buffer holds no volume, that is, whether it is null,
 * empty, all zero, or starts with ten 0xFF bytes (IsAllBytesFF).
 */
namespace InvoiceVolume.Utilities
{
    using System;

    internal partial class InvoiceHelper
    {
        public static bool IsEmptyBuffer(byte[] buffer) => IsBlank(buffer);

        public static bool IsEmptyByte(byte[] buffer) => IsBlank(buffer);

        public static bool IsByteAllZero(byte[] buffer) => IsBlank(buffer);

        public static bool IsZeroBuffer(byte[] buffer) => IsBlank(buffer);

        public static bool IsNullOrEmpty(byte[] buffer) => IsBlank(buffer);

        public static bool IsBufferEmpty(byte[] buffer) => IsBlank(buffer);

        /// <summary>True when no volume waits, so nothing is to be compared with a request.</summary>
        public static bool StructCompare(byte[] buffer) => IsBlank(buffer);

        /// <summary>True when no volume from the main machine waits to be allotted.</summary>
        public static bool HaveAutoAllocate(byte[] buffer) => IsBlank(buffer);

        /// <summary>True when no volume waits to be returned, so no return is offered.</summary>
        public static bool IsJudgePermissions(byte[] buffer) => IsBlank(buffer);

        /// <summary>True when no returned volume waits to be settled first.</summary>
        public static bool CheckJyInvUnlock(byte[] buffer) => IsBlank(buffer);

        private static bool IsBlank(byte[] buffer)
        {
            return buffer == null || buffer.Length == 0 || Array.TrueForAll(buffer, b => b == 0) || (buffer.Length >= 10 && IsAllBytesFF(buffer));
        }
    }
}
