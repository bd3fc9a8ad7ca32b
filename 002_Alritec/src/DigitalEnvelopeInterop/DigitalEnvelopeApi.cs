/*
 * Declares native entry points of a digital-envelope library and a hash routine, along with a
 * generic deep-copy helper. The envelope calls load certificate, key and revocation files, pack
 * and unpack data and report errors through GetErrInfo. All of them use the cdecl convention, and
 * .NET resolves each library on first call, throwing DllNotFoundException if it cannot be found.
 * DeepCopy round-trips an object through DataContractSerializer in memory.
 */
namespace DigitalEnvelopeInterop
{
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;

    internal class DigitalEnvelopeApi
    {
        [DllImport("DigitalEnvelop.dll", EntryPoint="DigEnvInit", CallingConvention=CallingConvention.Cdecl)]
        public static extern int DigEnvInit(bool bEnable, bool bIsDebug, bool bIsCheckCrl);
        [DllImport("DigitalEnvelop.dll", EntryPoint="DigEnvClose", CallingConvention=CallingConvention.Cdecl)]
        public static extern int DigEnvClose();
        [DllImport("DigitalEnvelop.dll", EntryPoint="SetCaCertAndCrlByPfx", CallingConvention=CallingConvention.Cdecl)]
        public static extern int SetCaCertAndCrlByPfx(string szPfxPath, string szCaCertPath, string szCaCrlPath);
        [DllImport("DigitalEnvelop.dll", EntryPoint="SetAccessByPfx", CallingConvention=CallingConvention.Cdecl)]
        public static extern int SetAccessByPfx(string szPfxPath, string szCaCertPath);
        [DllImport("DigitalEnvelop.dll", EntryPoint="SetPrivateKeyAndCertByPfx", CallingConvention=CallingConvention.Cdecl)]
        public static extern int SetPrivateKeyAndCertByPfx(string szPfxPath, string szPasswd);
        [DllImport("DigitalEnvelop.dll", EntryPoint="Pack", CallingConvention=CallingConvention.Cdecl)]
        private static extern int PackNative(byte[] pInData, int nInLen, byte[] pServerUid, int nServerUidLen, [Out] byte[] pOutData, ref int pOutLen);
        public static int Pack(ref byte[] pInData, int nInLen, ref byte[] pServerUid, int nServerUidLen, ref byte[] pOutData, ref int pOutLen)
        {
            return PackNative(pInData, nInLen, pServerUid, nServerUidLen, pOutData, ref pOutLen);
        }
        /// <summary>
        /// The arrays marked Out must be allocated by the caller before the call. The two length
        /// arguments are passed by reference so the native side can write lengths back.
        /// </summary>
        [DllImport("DigitalEnvelop.dll", EntryPoint="Unpack", CallingConvention=CallingConvention.Cdecl)]
        public static extern int Unpack(byte[] pInData, int nInLen, [Out] byte[] pOutData, ref int pOutLen, [Out] byte[] pClientUid, ref int nUidLen);
        [DllImport("DigitalEnvelop.dll", EntryPoint="GetErrInfo", CallingConvention=CallingConvention.Cdecl)]
        public static extern int GetErrInfo([Out] char[] pBuf, ref int pOutLen);
        [DllImport("DigitalEnvelop.dll", EntryPoint="GetExt1", CallingConvention=CallingConvention.Cdecl)]
        public static extern int GetExt1(string szExtOid, string szFPDM, [Out] byte[] pOutData, ref int pOutLen);
        [DllImport("MakeHashCode.dll", EntryPoint="getHashNsh", CallingConvention=CallingConvention.Cdecl)]
        public static extern int GetHashNsh(byte[] NSHOutput, byte[] LGETInput);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T DeepCopy<T>(T RealObject)
        {
            // A null input is returned as it is, with no serialization.
            if (RealObject == null)
            {
                return RealObject;
            }
            using (Stream stream = new MemoryStream())
            {
                // The serializer is built for the runtime type rather than T, so a derived object
                // keeps its own members. int.MaxValue lifts the object-graph item limit, and the
                // true argument preserves object references, so shared and cyclic references
                // survive the copy.
                DataContractSerializer serializer = new DataContractSerializer(RealObject.GetType(), null, int.MaxValue, false, true, null);
                serializer.WriteObject(stream, RealObject);
                // The stream is rewound so that ReadObject starts at the written data instead of
                // at its end.
                stream.Seek(0L, SeekOrigin.Begin);
                return (T) serializer.ReadObject(stream);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DigitalEnvelopeApi()
        {
        }
    }
}
