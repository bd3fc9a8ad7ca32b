/*
 * The hidden-string accessor this part reads (STRTABLE): the product hid its texts (the SQL and
 * parameter names of InitialDAL, the print-setup titles). Each member returns its own name as an
 * opaque token, the same every time; no text stands behind it, so a step that runs such a token as
 * SQL fails as it would without its data.
 */
namespace Alritec.Fwkp.Xtsz
{
    public static class STRTABLE
    {
        public static string ZH_59 { get { return "ZH_59"; } }
        public static string ZH_96 { get { return "ZH_96"; } }
        public static string ZH_97 { get { return "ZH_97"; } }
        public static string ZH_98 { get { return "ZH_98"; } }
        public static string ZH_99 { get { return "ZH_99"; } }
        public static string ZH_135 { get { return "ZH_135"; } }
        public static string ZH_147 { get { return "ZH_147"; } }
        public static string ZH_167 { get { return "ZH_167"; } }
        public static string ZH_221 { get { return "ZH_221"; } }
        public static string ZH_274 { get { return "ZH_274"; } }
        public static string ZH_320 { get { return "ZH_320"; } }
        public static string ZH_358 { get { return "ZH_358"; } }
        public static string ZH_408 { get { return "ZH_408"; } }
        public static string ZH_450 { get { return "ZH_450"; } }
        public static string ZH_496 { get { return "ZH_496"; } }
        public static string ZH_537 { get { return "ZH_537"; } }
        public static string ZH_590 { get { return "ZH_590"; } }
        public static string ZH_643 { get { return "ZH_643"; } }
        public static string ZH_691 { get { return "ZH_691"; } }
        public static string ZH_736 { get { return "ZH_736"; } }
        public static string ZH_788 { get { return "ZH_788"; } }
        public static string ZH_830 { get { return "ZH_830"; } }
        public static string ZH_874 { get { return "ZH_874"; } }
        public static string ZH_2275 { get { return "ZH_2275"; } }
        public static string ZH_2283 { get { return "ZH_2283"; } }
        public static string ZH_2297 { get { return "ZH_2297"; } }
        public static string ZH_2309 { get { return "ZH_2309"; } }
        public static string ZH_2317 { get { return "ZH_2317"; } }
        public static string ZH_2383 { get { return "ZH_2383"; } }
        public static string ZH_2627 { get { return "ZH_2627"; } }
        public static string ZH_2785 { get { return "ZH_2785"; } }
        public static string ZH_2791 { get { return "ZH_2791"; } }
    }
}
