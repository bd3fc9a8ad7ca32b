/*
 * Carries the invoice count for an upload; unlike other records, Fpzs starts null.
 */
namespace misalia.Bean
{
    class ClsInvUpload : ClsCommon
    {
        /// <summary>
        /// 总张数
        /// </summary>
        private object fpzs;
        public string Fpzs
        {
            get { return fpzs as string; }
            set { fpzs = value; }
        }
    }
}
