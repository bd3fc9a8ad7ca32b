/*
 * Each helper takes untyped object arguments, casts them to string, byte array or IDEAXT, and
 * forwards them to a single library call, so an argument of the wrong type fails with
 * InvalidCastException.
 */
using Alritec.Framework.Plugin.Core.Crypto;
using System;
using System.Data.SQLite;
using System.Runtime.CompilerServices;

namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int IndexOfString(object text, object value, int startIndex)
        {
            // Returns -1 when value is not found; a startIndex beyond the text length throws.
            return ((string)text).IndexOf((string)value, startIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EncryptSubkey(object cipher, object key)
        {
            ((IDEAXT)cipher).encrypt_subkey((byte[])key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EncryptBlock(object cipher, object input, object output)
        {
            ((IDEAXT)cipher).encrypt((byte[])input, (byte[])output);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CollectGarbage()
        {
            // Forces a full, blocking collection of all generations.
            GC.Collect();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long ParseInt64(object value)
        {
            // A null string yields 0, non-numeric text throws FormatException, and numbers outside
            // the long range throw OverflowException.
            return Convert.ToInt64((string)value);
        }
    }
}
