/*
 * Result codes, invoice marks and check messages shared by the invoice checks of the main form.
 * SUCCESS is the "0000" every reply code is compared with, FAIL the "-1" of the failure replies,
 * and the two marks are the kplx values of the request (0 blue, any other red).
 */
namespace misalia
{
    class ClsConst
    {
        /// <summary>
        /// 税控开票常量
        /// </summary>
        public class TaxConstants
        {
            public const string SUCCESS = "0000";
            public const string SUCCESS_MSG = "成功";
            public const string FAIL = "-1";

            //开票类型：0蓝票，1红票
            public const string BLUE_MARK = "0";
            public const string RED_MARK = "1";

            //需先检查开票报文格式的设备类型
            public const string META_FACTORY_ID = "25";

            public const string ERR_INVOICE_XML = "开票请求报文格式错误";
            public const string ERR_PARSE_INVOICE = "开票请求报文解析失败";
            public const string ERR_INVOICE_FORMAT = "发票请求流水号格式错误";
            public const string ERR_DEVICE_ID = "销方纳税人识别号与当前税控设备不一致";
            public const string ERR_OILE_CODE = "证书密码与当前税控设备不一致";
            public const string ERR_SYJH = "税控设备密码有误或与当前税控设备不一致";
            public const string ERR_INVOICE_TYPE = "开票类型错误";
            public const string ERR_DRAWER = "开票人为空";
            public const string ERR_BUYER_NAME = "购方名称为空或超长";
            public const string ERR_BUYER_TAXNO = "购方纳税人识别号格式错误";
            public const string ERR_BUYER_ADDRESS_PHONE = "购方地址电话超长";
            public const string ERR_BUYER_ACCOUNT = "购方银行账号须为数字";
            public const string ERR_LONG_INFOITEM1 = "购方信息超长";
            public const string ERR_REMARK = "备注超长";
            public const string ERR_PAYEE = "收款人超长";
            public const string ERR_REVIEWER = "复核人超长";
            public const string ERR_SELLER_ADDRESS_PHONE = "销方地址电话超长";
            public const string ERR_SELLER_BANK_ACCOUNT = "销方银行账号超长";
            public const string ERR_BLUE_ORIGINAL_CODE = "蓝票的原发票代码须为空";
            public const string ERR_BLUE_ORIGINAL_NO = "蓝票的原发票号码须为空";
            public const string Err_Invoice_CODE = "原发票代码格式错误";
            public const string Err_Invoice_No = "原发票号码格式错误";
            public const string ERR_INVOICE_AMOUNT1 = "合计金额格式错误";
            public const string ERR_INVOICE_TAX_AMOUNT = "合计税额格式错误";
            public const string ERR_INVOICE_TOTAL_AMOUNT = "价税合计格式错误";
            public const string ERR_AMOUNT_SIGN = "金额符号与开票类型不符";
            public const string ERR_AMOUNT_SUM = "合计金额与合计税额之和不等于价税合计";
            public const string ERR_ITEMS_COUNT = "明细行数须为1至100行";
        }
    }
}
