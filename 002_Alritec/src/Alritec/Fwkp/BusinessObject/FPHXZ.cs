namespace Alritec.Fwkp.BusinessObject
{
    /// <summary>
    /// 发票行性质：商品行的 FPHXZ 字段按数值记录（"0" 商品行，"1" 折扣行，"2" 被折扣的商品行），
    /// 其余为导入、清单与差额征税各处区分的行类
    /// </summary>
    public enum FPHXZ
    {
        SPXX = 0,
        ZKXED = 1,
        SXED = 2,
        DZFYXSE,
        DLZZSXSE,
        FP_ZHCX,
        FPHXZ_QDZK,
        FPHXZ_QDZK_BTYZH,
        FPHXZ_DiJiaKouChu,
        FPHXZ_YiJiaKouChu
    }
}
