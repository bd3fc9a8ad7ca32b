/*
 * Runtime helper of the protector that hid this program's own names: resolves a metadata token of
 * this assembly to its type handle. No strings are kept or decoded here.
 */
using System;

namespace vYQwQOBpQKxv62YWdN
{
    internal class rEFd09n05jxDrTNC6b
    {
        internal static RuntimeTypeHandle YQqfsKbpQ31t6(int token)
        {
            return typeof(rEFd09n05jxDrTNC6b).Module.ResolveType(token).TypeHandle;
        }
    }
}
