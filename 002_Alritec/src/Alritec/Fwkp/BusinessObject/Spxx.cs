namespace Alritec.Fwkp.BusinessObject
{
    /// <summary>
    /// 一行商品（货物或应税劳务）的录入数据，由 Invoice.AddSpxx/InsertSpxx 计算金额税额后加入发票
    /// </summary>
    public class Spxx
    {
        public string Spmc;
        public string Spsm;
        public string SLv;
        public string Ggxh;
        public string Jldw;
        public string Dj;
        public string SL;
        public string Je;
        public string Se;
        public string Flbm;
        public string Spbh;
        public string Xsyh;
        public string Yhsm;
        public string Lslvbs;
        public bool Hsjbz;
        public ZYFP_LX ZyfpLx = ZYFP_LX.ZYFP;

        public Spxx(string spmc, string spsm, string slv)
        {
            Spmc = spmc;
            Spsm = spsm;
            SLv = slv;
        }

        public Spxx(string spmc, string spsm, string slv, string ggxh, string jldw, string dj, bool hsjbz, ZYFP_LX zyfplx)
            : this(spmc, spsm, slv)
        {
            Ggxh = ggxh;
            Jldw = jldw;
            Dj = dj;
            Hsjbz = hsjbz;
            ZyfpLx = zyfplx;
        }
    }
}
