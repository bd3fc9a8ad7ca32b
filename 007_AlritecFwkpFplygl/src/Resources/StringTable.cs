/*
 * The hidden-string accessors this part reads (StringTable.GetString, StringTable.hNs1b1ABIH): the
 * product hid its texts (SQL, parameter and column names, layout paths, control names, messages),
 * so each returns an opaque token made from its id only, the same every time (GUIDE.md, "Hidden
 * strings").
 */
namespace Resources
{
    internal static class StringTable
    {
        public static string GetString(int id)
        {
            return "S" + id;
        }

        public static string hNs1b1ABIH(int id)
        {
            return "H" + id;
        }
    }
}
