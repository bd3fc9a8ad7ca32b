/*
 * Holds taxpayer values as process-wide static strings, so every caller in the process reads and
 * writes the same copy. Each property simply gets or sets one backing field, with no locking.
 */
namespace misalia
{
    /// <summary>
    /// 纳税人数据类
    /// </summary>
    class ClsTaxpayer
    {
        #region public data
        /// <summary>
        /// Each field starts as an empty string, so reads return "" rather than null until a value
        /// is assigned.
        /// </summary>
        private static string sh = "";
        private static string pass = "";
        private static string certOrg = "";
        private static string strNSRSBH = "";
        private static string strYHZH = "";
        private static string strKPRDM = "";
        private static string jqm = "";
        private static string capin = "";

        /// <summary>
        /// None of the setters checks its value, so null or any other string is stored as given and
        /// read back unchanged.
        /// </summary>
        public static string Sh
        {
            get { return sh; }
            set { sh = value; }
        }

        public static string Pass
        {
            get { return pass; }
            set { pass = value; }
        }

        public static string CertOrg
        {
            get { return certOrg; }
            set { certOrg = value; }
        }

        public static string StrNSRSBH
        {
            get { return strNSRSBH; }
            set { strNSRSBH = value; }
        }

        public static string StrYHZH
        {
            get { return strYHZH; }
            set { strYHZH = value; }
        }

        public static string StrKPRDM
        {
            get { return strKPRDM; }
            set { strKPRDM = value; }
        }

        public static string Jqm
        {
            get { return jqm; }
            set { jqm = value; }
        }

        public static string Capin
        {
            get { return capin; }
            set { capin = value; }
        }
        #endregion
    }
}
