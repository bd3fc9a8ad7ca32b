namespace Alritec.Fwkp.BusinessObject
{
    /// <summary>
    /// 商品行（明细、清单）字段名：每行是以此为键的 Dictionary&lt;InvoiceItemField, string&gt;；
    /// 表格列名与字段名相同（查看窗口按列名 Enum.Parse 取值）
    /// </summary>
    public enum InvoiceItemField
    {
        Amount, BMB_BBH, CODE, DeductionAmount, DJ, dj, djhh, djxh, DW, Fl, FLBM, flbm, FP_YHBZ,
        FP_YHBZDESC, FPHXZ, fplx, FWMC, GG, GGXH, ggxh, GHMC, HH_BZ, HJJE, HSBZ, hsbz, HSDJ, HSJBZ,
        HSJE, HSJG, HSJJE, HWMC, HXZ, ID, ItemName, JE, JLDW, jldw, KCE, kce, KCE_2, KCESM, LSLBM,
        LSLBS, LSLVBS, Lslvbs, lslvbs, LSLVBZ, MC, mc, NAME, NCSE, PH, PreferentialPolicyFlag,
        PriceTaxFlag, QBZK, Quantity, QYSPBM, QYSPMC, SE, se, SE_2, SerialNumber, SKDW, SL, sl, SL0,
        SL_BZ, SLV, slv, SPBH, SPBM, spbm, SPDJ, SPDM, SPDW, SPFLBM, SPGGXH, SPHSJBZ, SPHXZ, SPJE,
        spje, SPJLDW, SPMC, Spmc, spmc, Spmlbm, SPSE, spse, SPSL, spsl, SPSL_2, SPSLV, SPSM, Spsm,
        spsmz, SPZDYBM, SPZKJE, SPZKLX, SPZT, TaxAmount, TaxInclusiveFlag, TaxRate, Unit, UnitPrice,
        VatSpecialManagement, WSJG, XH, xmje, xmmc, XSSYHZC, XSYH, Xsyh, xsyh, YBHJE, YHSM, yhsm,
        YHSMBS, YHZCBS, Yhzcbs, yhzcbs, YHZCBS_FL, YHZCLX, YHZCMC, yhzcmc, YHZCS, YHZCSCJ, yhzcsm,
        YHZCSMC, YHZCSYHSM, ZDYLZW, ZeroRateFlag, ZKH, ZKHHJBZ, zxbm
    }
}
