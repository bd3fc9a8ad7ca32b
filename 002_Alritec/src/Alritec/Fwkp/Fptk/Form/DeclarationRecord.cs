using Alritec.Fwkp.BusinessObject;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>
    /// 一张待开票单据（导入文件中的一条销售单据）：单据号、所在文件与单据的发票信息
    /// </summary>
    public class DeclarationRecord
    {
        /// <summary>单据号</summary>
        public string Djh { get; private set; }

        /// <summary>单据所在的文件</summary>
        public string File { get; set; }

        public InvoiceInfo Fpxx { get; set; }

        public DeclarationRecord(string djh)
        {
            Djh = djh;
        }

        public override string ToString()
        {
            return Djh;
        }
    }
}
