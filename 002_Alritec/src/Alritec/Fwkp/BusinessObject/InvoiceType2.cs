namespace Alritec.Fwkp.BusinessObject
{
    /// <summary>
    /// 发票种类。六种主票种取金税卡上的种类代码（0 专用、2 普通、11 货运、12 机动车、41 卷票、
    /// 51 电子），卡的当前代码号码、库存、锁死与抄报状态都按这个代码查；其余是各窗口、导入
    /// 与打印区分的细类
    /// </summary>
    public enum InvoiceType2
    {
        ZYFP = 0,
        PTFP = 2,
        HYFP = 11,
        JDCFP = 12,
        JSFP = 41,
        DZFP = 51,
        CPZYFP = 100,
        CPYFP,
        DZZZS_ZYFP,
        JTFP,
        XHHZD,
        JDCPFP,
        ZZSFP,
        ZYFP_hw,
        ZYFP_XXFW,
        ZYFP_PTFP
    }
}
