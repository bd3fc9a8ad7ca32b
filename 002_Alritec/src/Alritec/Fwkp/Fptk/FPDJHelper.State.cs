/*
 * The helper's state: its logger, the program's card (its clock stamps the import log) and the
 * byte limits the declaration checks hold fields to: the commodity-code version, the goods name
 * and the relief description (GBK bytes, as ToolUtil.GetByteCount counts them).
 */
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {
        public FPDJHelper()
        {
            log = LogUtil.GetLogger<FPDJHelper>();
            taxCard = TaxCardFactory.CreateTaxCard();
            MaxVersionByteCount = 10;
            MaxGoodsNameByteCount = 92;
            MaxGoodsRemarkByteCount = 50;
        }
    }
}
