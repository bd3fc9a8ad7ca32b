/*
 * The hidden-string accessors this part reads (ResourceStrings.StringTable.GetString/KKhhxK0eFw,
 * kZbye5dvXD8RwE6BFH.StringTable.KKhhxK0eFw): the product hid its texts (SQL, parameter and column
 * names, messages, layout paths, image names), so each id gives an opaque token made from the id
 * alone, the same every time (GUIDE.md, "Hidden strings"). Both names read one table.
 */
namespace ResourceStrings
{
    internal static class StringTable
    {
        internal static string GetString(int id)
        {
            return "S" + id;
        }

        internal static string KKhhxK0eFw(int id)
        {
            return GetString(id);
        }
    }
}

namespace kZbye5dvXD8RwE6BFH
{
    internal static class StringTable
    {
        internal static string KKhhxK0eFw(int id)
        {
            return ResourceStrings.StringTable.GetString(id);
        }
    }
}
