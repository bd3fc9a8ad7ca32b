/*
 * The invoice stock query window: the card's volumes in the shared stock list, with its type,
 * year and month filters.
 */
using Alritec.Fwkp.Fplygl.Form.Abstract;

namespace Alritec.Fwkp.Fplygl.Form.Commonly
{
    public class StockQuery : StockList
    {
        public StockQuery()
        {
            Name = "StockQuery";
            strDaYinTitle = "发票库存查询";
        }
    }
}
