namespace Alritec.Fwkp.BusinessObject
{
    /// <summary>
    /// 商品行（明细、清单）字段名：每行是以此为键的 Dictionary&lt;InvoiceItemField, string&gt;；
    /// 表格列名与字段名相同（查看窗口按列名 Enum.Parse 取值）
    /// </summary>
    public enum InvoiceItemField
    {
        Amount, BMB_BBH, CODE, DeductionAmount, DJ, djhh, djxh, DW, Fl, FLBM, FP_YHBZ,
        FP_YHBZDESC, FPHXZ, fplx, FWMC, GG, GGXH, GHMC, HH_BZ, HJJE, HSBZ, HSDJ, HSJBZ,
        HSJE, HSJG, HSJJE, HWMC, HXZ, ID, ItemName, JE, JLDW, KCE, KCE_2, KCESM, LSLBM,
        LSLBS, LSLVBS, LSLVBZ, MC, NAME, NCSE, PH, PreferentialPolicyFlag,
        PriceTaxFlag, QBZK, Quantity, QYSPBM, QYSPMC, SE, SE_2, SerialNumber, SKDW, SL, SL0,
        SL_BZ, SLV, SPBH, SPBM, SPDJ, SPDM, SPDW, SPFLBM, SPGGXH, SPHSJBZ, SPHXZ, SPJE,
        SPJLDW, SPMC, Spmlbm, SPSE, SPSL, SPSL_2, SPSLV, SPSM,
        spsmz, SPZDYBM, SPZKJE, SPZKLX, SPZT, TaxAmount, TaxInclusiveFlag, TaxRate, Unit, UnitPrice,
        VatSpecialManagement, WSJG, XH, xmje, xmmc, XSSYHZC, XSYH, YBHJE, YHSM,
        YHSMBS, YHZCBS, YHZCBS_FL, YHZCLX, YHZCMC, YHZCS, YHZCSCJ, yhzcsm,
        YHZCSMC, YHZCSYHSM, ZDYLZW, ZeroRateFlag, ZKH, ZKHHJBZ, zxbm
    }
}
