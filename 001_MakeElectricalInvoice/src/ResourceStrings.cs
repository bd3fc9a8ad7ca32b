/*
 * The hidden-string accessor this part reads (ResourceStrings.TextEntries.Ushn1vyok/GetString/
 * GetText): the product hid its texts (SQL, node paths, service and file names, messages), so each
 * id gives an opaque token made from the id alone, the same every time (GUIDE.md, "Hidden
 * strings"). The three names read one table.
 */
namespace ResourceStrings
{
    internal static class TextEntries
    {
        internal static string Ushn1vyok(int id)
        {
            return "S" + id;
        }

        internal static string GetString(int id)
        {
            return Ushn1vyok(id);
        }

        internal static string GetText(int id)
        {
            return Ushn1vyok(id);
        }
    }
}
