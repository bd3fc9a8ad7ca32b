using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Common.Forms;

namespace Alritec.Fwkp.Fptk.Form
{
    /// <summary>货运、机动车发票窗口的税率选项与红字金额校验</summary>
    public class InvoiceHelper
    {
        /// <summary>授权税率（"0.13,0.09;0.03"）中每个数值一项，显示为百分数</summary>
        public List<SLV> GetSlvList(InvoiceType2 fplx, string sqslv)
        {
            List<SLV> list = new List<SLV>();
            foreach (string item in (sqslv ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Distinct())
            {
                decimal rate;
                if (decimal.TryParse(item, NumberStyles.Number, CultureInfo.InvariantCulture, out rate))
                {
                    string show = (rate * 100).ToString("0.##", CultureInfo.InvariantCulture) + "%";
                    list.Add(new SLV(fplx, ZYFP_LX.ZYFP, rate.ToString("0.#####", CultureInfo.InvariantCulture), show, show));
                }
            }
            return list;
        }

        /// <summary>税率文字（"13%"、"0.13" 或选项的显示文字）的数值；不是税率时原样返回</summary>
        public string GetSLValue(string text)
        {
            decimal rate;
            string value = (text ?? "").Trim();
            if (!decimal.TryParse(value.TrimEnd('%'), NumberStyles.Number, CultureInfo.InvariantCulture, out rate))
            {
                return value;
            }
            return (value.EndsWith("%") ? rate / 100 : rate).ToString("0.#####", CultureInfo.InvariantCulture);
        }

        /// <summary>授权税率中与 slv 相同的一项；没有时以 slv 建立一项</summary>
        public SLV GetSLv(string slv, int type, InvoiceType2 fplx, string sqslv)
        {
            string value = GetSLValue(slv);
            SLV found = GetSlvList(fplx, sqslv).FirstOrDefault(s => s.DataValue == value);
            return found ?? new SLV(fplx, ZYFP_LX.ZYFP, value, slv, slv);
        }

        /// <summary>红字发票的金额不能超过所冲蓝字发票的金额 blueJe；超过时提示并返回 false</summary>
        public bool CheckRedJe(string blueJe, BusinessObject.Invoice red)
        {
            decimal blue, amount;
            if (!decimal.TryParse(blueJe, NumberStyles.Number, CultureInfo.InvariantCulture, out blue)
                || !decimal.TryParse(red.GetHjJe(), NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
            {
                return true;
            }
            if (Math.Abs(amount) > Math.Abs(blue))
            {
                MessageManager.ShowMsgBox("红字发票金额不能大于原蓝字发票金额", new string[] { blueJe });
                return false;
            }
            return true;
        }
    }
}
