/*
 * The hidden-string accessors this part reads (StatusCodes.StatusValues, StringTable.TextTable): the
 * product hid their texts. Each returns its own name as an opaque token, the same every time; no
 * text stands behind it.
 */
namespace StatusCodes
{
    public static class StatusValues
    {
        public static string ModeDefault { get { return "ModeDefault"; } }
        public static string ModeEleven { get { return "ModeEleven"; } }
        public static string ModeTwelve { get { return "ModeTwelve"; } }
        public static string ModeForty { get { return "ModeForty"; } }
    }
}

namespace StringTable
{
    public static class TextTable
    {
        public static string LookupTextOne { get { return "LookupTextOne"; } }
        public static string LookupTextTwo { get { return "LookupTextTwo"; } }
        public static string LookupTextThree { get { return "LookupTextThree"; } }
        public static string LookupTextFour { get { return "LookupTextFour"; } }
    }
}
