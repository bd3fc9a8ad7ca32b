/*
 * Holds one node's state in public mutable fields with no validation, and the class enforces no
 * link between IsPreferential, PreferentialPolicyCode and xsyh_canuse.
 */
using System.Collections.Generic;

namespace Alritec.Fwkp.Fptk.Form
{
    public class SPNode
    {
        public string TaxCategoryCode;              // 分类编码
        public List<int> mat_list;                  // 属于该分类的商品
        public bool IsPreferential;                 // 是否享受优惠
        public string PreferentialPolicyCode;       // 优惠政策
        public string ZeroRateFlag;                 // 零税率标识
        public bool xsyh_canuse;                    // 优惠当前是否可用

        /// <summary>
        /// Strings start empty rather than null, and mat_list starts as an empty list, so product
        /// ids can be added right away.
        /// </summary>
        public SPNode()
        {
            TaxCategoryCode = "";
            mat_list = new List<int>();
            IsPreferential = false;
            PreferentialPolicyCode = "";
            xsyh_canuse = false;
            ZeroRateFlag = "";
        }
    }
}
