/*
 * Describes one range of blank invoice numbers under an invoice code, with the start, end and
 * count kept as separate text values that start empty.
 */
namespace misalia.Bean
{
    class ClsVolume
    {
        /// <summary>
        /// 发票代码
        /// </summary>
        private object fpdm = "";

        public string Fpdm
        {
            get { return fpdm as string; }
            set { fpdm = value; }
        }
        /// <summary>
        /// 发票号码起
        /// </summary>
        private object fphmq = "";

        public string Fphmq
        {
            get { return fphmq as string; }
            set { fphmq = value; }
        }
        /// <summary>
        /// 发票号码止
        /// </summary>
        private object fphmz = "";

        public string Fphmz
        {
            get { return fphmz as string; }
            set { fphmz = value; }
        }
        /// <summary>
        /// 发票数量
        /// </summary>
        private object fpsl = "";

        public string Fpsl
        {
            get { return fpsl as string; }
            set { fpsl = value; }
        }
    }
}
