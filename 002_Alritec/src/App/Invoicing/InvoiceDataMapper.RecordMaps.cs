/*
 * Converts stored invoice data into maps that the invoicing service uses later. BuildGoodsLists
 * walks a list of row dictionaries and reads each column under a StringTable key. It trims spaces
 * from each value and appends one InvoiceItemField map per row to the caller's list. The tax value
 * is reformatted only when the tax card reports one particular software version.
 * ToInvoiceDictionary copies an InvoiceInfo record field by field into a new string-keyed
 * dictionary, blanking absent values and building a reference to the original invoice for red
 * invoices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Alritec.Fwkp.BusinessObject;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Util;
using App.InvoiceServices;
using ResourceStrings;

namespace App.Invoicing
{
	internal partial class InvoiceDataMapper : IInvoiceService
	{
		/// <summary>
		/// Splist is appended to, never cleared, so calling twice with the same rows yields
		/// duplicates. Each element of list must be a Dictionary&lt;string, object&gt; holding
		/// every column looked up below. If an element is not such a dictionary, the as cast gives
		/// null and the first indexer access throws. A missing key throws KeyNotFoundException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BuildGoodsLists(ArrayList list, List<Dictionary<InvoiceItemField, string>> Splist)
		{
			// The card is created once before the loop, so every row is judged against the same
			// SoftVersion.
			TaxCard taxCard = TaxCardFactory.CreateTaxCard();
			for (int i = 0; i < list.Count; i++)
			{
				Dictionary<string, object> dictionary = list[i] as Dictionary<string, object>;
				// Dictionary.Add throws on a repeated key, so each InvoiceItemField is added
				// exactly once per row.
				Dictionary<InvoiceItemField, string> dictionary2 = new Dictionary<InvoiceItemField, string>();
				// Only spaces are trimmed, not tabs or line breaks, and numeric columns such as
				// price, quantity and amount keep their stored text without parsing.
				dictionary2.Add(InvoiceItemField.HWMC, dictionary[StringTable.GetString(28654)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.GGXH, dictionary[StringTable.GetString(3870)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.JLDW, dictionary[StringTable.GetString(3860)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.HSBZ, dictionary[StringTable.GetString(32720)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.SPDJ, dictionary[StringTable.GetString(10646)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.SPSL, dictionary[StringTable.GetString(17470)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.SPJE, dictionary[StringTable.GetString(3882)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.SPSE, dictionary[StringTable.GetString(3894)].ToString().Trim(new char[]
				{
					' '
				}));
				// Only for the matching software version is the tax value round-tripped through
				// ParseDecimal; other versions keep the trimmed text as stored.
				if (taxCard.SoftVersion == StringTable.GetString(32734))
				{
					// An empty trimmed value takes the blank branch, so ParseDecimal is only given
					// non-empty text.
					if (dictionary[StringTable.GetString(11156)].ToString().Trim(new char[]
					{
						' '
					}) == null || !(dictionary[StringTable.GetString(11156)].ToString().Trim(new char[]
					{
						' '
					}) != ""))
					{
						dictionary2.Add(InvoiceItemField.SE, "");
					}
					else
					{
						decimal d = this.ParseDecimal(dictionary[StringTable.GetString(11156)].ToString().Trim(new char[]
						{
							' '
						}));
						// decimal.ToString uses the current culture, so the decimal separator
						// follows the machine's regional settings.
						dictionary2.Add(InvoiceItemField.SE, d.ToString());
					}
				}
				else
				{
					// The trailing ToString on a string returns the same text, so this stores the
					// trimmed value unchanged.
					dictionary2.Add(InvoiceItemField.SE, dictionary[StringTable.GetString(11156)].ToString().Trim(new char[]
					{
						' '
					}).ToString());
				}
				string value = "";
				// A DBNull in this column leaves SPSM as an empty string instead of reading the
				// cell.
				if (!(dictionary[StringTable.GetString(3906)] is DBNull))
				{
					value = dictionary[StringTable.GetString(3906)].ToString().Trim(new char[]
					{
						' '
					});
				}
				dictionary2.Add(InvoiceItemField.SPSM, value);
				// ZKHHJBZ is always written empty for every row.
				dictionary2.Add(InvoiceItemField.ZKHHJBZ, "");
				// ParseBool receives the raw column value rather than trimmed text, and KCE stores
				// one of two StringTable strings depending on its result.
				dictionary2.Add(InvoiceItemField.KCE, (this.ParseBool(dictionary[StringTable.GetString(3914)])) ? StringTable.GetString(3416) : StringTable.GetString(2720));
				dictionary2.Add(InvoiceItemField.KCESM, dictionary[StringTable.GetString(32778)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.FPHXZ, dictionary[StringTable.GetString(19024)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.YHZCBS, dictionary[StringTable.GetString(32794)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.LSLBS, dictionary[StringTable.GetString(28666)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.YHZCMC, dictionary[StringTable.GetString(32806)].ToString().Trim(new char[]
				{
					' '
				}));
				dictionary2.Add(InvoiceItemField.LSLBM, dictionary[StringTable.GetString(32818)].ToString().Trim(new char[]
				{
					' '
				}));
				// The map is added only after all its fields are set. An exception partway through
				// leaves earlier rows in Splist but nothing from the failing row.
				Splist.Add(dictionary2);
			}
		}

		/// <summary>
		/// Builds a fresh dictionary on each call. Values keep mixed types (strings, the record's
		/// own field types, a bool and a possible null), so readers must cast by key.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<string, object> ToInvoiceDictionary(InvoiceInfo fpxx)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add(StringTable.GetString(23468), Alritec.Fwkp.BusinessObject.Invoice.FPLX2Str(fpxx.fplx));
			dictionary.Add(StringTable.GetString(24006), fpxx.fpdm);
			dictionary.Add(StringTable.GetString(23994), fpxx.fphm);
			dictionary.Add(StringTable.GetString(23496), ToolUtil.FormatDateTimeEx(fpxx.kprq));
			dictionary.Add(StringTable.GetString(30702), fpxx.kpjh);
			dictionary.Add(StringTable.GetString(27910), fpxx.jqbh);
			dictionary.Add(StringTable.GetString(30930), fpxx.xsdjbh);
			dictionary.Add(StringTable.GetString(30946), fpxx.jmbbh);
			dictionary.Add(StringTable.GetString(30714), fpxx.mw);
			dictionary.Add(StringTable.GetString(31180), "");
			dictionary.Add(StringTable.GetString(23568), fpxx.gfmc);
			dictionary.Add(StringTable.GetString(23556), fpxx.gfsh);
			dictionary.Add(StringTable.GetString(30722), fpxx.sfzhm);
			dictionary.Add(StringTable.GetString(30734), fpxx.cllx);
			dictionary.Add(StringTable.GetString(30750), fpxx.cpxh);
			dictionary.Add(StringTable.GetString(30762), fpxx.cd);
			dictionary.Add(StringTable.GetString(30778), fpxx.hgzh);
			dictionary.Add(StringTable.GetString(30786), fpxx.jkzmsh);
			dictionary.Add(StringTable.GetString(30798), fpxx.sjdh);
			dictionary.Add(StringTable.GetString(30808), fpxx.fdjhm);
			dictionary.Add(StringTable.GetString(29320), fpxx.clsbdh);
			dictionary.Add(StringTable.GetString(23636), fpxx.xfmc);
			dictionary.Add(StringTable.GetString(30818), fpxx.xfdh);
			dictionary.Add(StringTable.GetString(23624), fpxx.xfsh);
			dictionary.Add(StringTable.GetString(30830), fpxx.xfzh);
			dictionary.Add(StringTable.GetString(30846), fpxx.xfdz);
			dictionary.Add(StringTable.GetString(30862), fpxx.xfyh);
			// A blank rate, or one equal to this StringTable value, is stored as null rather than
			// text, so readers must handle a null rate.
			if (fpxx.sLv == "" || fpxx.sLv == StringTable.GetString(32324))
			{
				dictionary.Add(StringTable.GetString(3860), null);
			}
			else
			{
				dictionary.Add(StringTable.GetString(3860), fpxx.sLv);
			}
			dictionary.Add(StringTable.GetString(23544), fpxx.se);
			dictionary.Add(StringTable.GetString(30878), fpxx.zgswjgmc);
			dictionary.Add(StringTable.GetString(30894), fpxx.zgswjgdm);
			dictionary.Add(StringTable.GetString(23532), fpxx.je);
			dictionary.Add(StringTable.GetString(30906), fpxx.dw);
			dictionary.Add(StringTable.GetString(30920), fpxx.xcrs);
			dictionary.Add(StringTable.GetString(23734), fpxx.kpr);
			dictionary.Add(StringTable.GetString(23714), fpxx.skr);
			dictionary.Add(StringTable.GetString(23724), fpxx.fhr);
			dictionary.Add(StringTable.GetString(31022), fpxx.zyspmc);
			dictionary.Add(StringTable.GetString(3870), "");
			dictionary.Add(StringTable.GetString(31038), fpxx.zyspsm);
			dictionary.Add(StringTable.GetString(23674), fpxx.bz);
			dictionary.Add(StringTable.GetString(30982), fpxx.dybz);
			// Stores only whether list detail exists, as a bool, not the detail itself.
			dictionary.Add(StringTable.GetString(31264), fpxx.Qdxx != null);
			dictionary.Add(StringTable.GetString(23764), fpxx.zfbz);
			dictionary.Add(StringTable.GetString(30970), fpxx.bsbz);
			dictionary.Add(StringTable.GetString(30994), fpxx.xfbz);
			dictionary.Add(StringTable.GetString(27964), fpxx.jym);
			dictionary.Add(StringTable.GetString(30960), fpxx.bsq);
			dictionary.Add(StringTable.GetString(31070), fpxx.ssyf);
			dictionary.Add(StringTable.GetString(31006), fpxx.redNum);
			dictionary.Add(StringTable.GetString(32834), StringTable.GetString(32846));
			dictionary.Add(StringTable.GetString(31056), fpxx.yysbz);
			dictionary.Add(StringTable.GetString(31190), fpxx.yshwxx);
			dictionary.Add(StringTable.GetString(21648), fpxx.sccjmc);
			// When keyFlagNo is zero, both numbers are written empty, even if invQryNo is
			// non-zero.
			if (fpxx.keyFlagNo == 0UL)
			{
				dictionary.Add(StringTable.GetString(31082), "");
				dictionary.Add(StringTable.GetString(31094), "");
			}
			else
			{
				dictionary.Add(StringTable.GetString(31082), fpxx.keyFlagNo.ToString());
				dictionary.Add(StringTable.GetString(31094), fpxx.invQryNo.ToString());
			}
			dictionary.Add(StringTable.GetString(31104), fpxx.bszt);
			// A null signature is stored as an empty string, so this key never holds null.
			dictionary.Add(StringTable.GetString(31116), (fpxx.sign == null) ? "" : fpxx.sign);
			dictionary.Add(StringTable.GetString(31128), ToolUtil.FormatDateTimeEx(fpxx.zfsj));
			dictionary.Add(StringTable.GetString(23452), "");
			string text = "";
			// A reference is built only for red invoices that carry both the original code and
			// number. The number is left-padded with zeros to eight characters, so code 1100 and
			// number 123 give 1100, the separator, then 00000123. PadLeft never truncates, so
			// longer numbers stay whole.
			if (fpxx.isRed && !string.IsNullOrEmpty(fpxx.blueFpdm) && !string.IsNullOrEmpty(fpxx.blueFphm))
			{
				text = fpxx.blueFpdm + StringTable.GetString(8524) + fpxx.blueFphm.PadLeft(8, '0');
			}
			dictionary.Add(StringTable.GetString(32888), text);
			// This and the following fields turn null into an empty string, so those keys never
			// hold null.
			dictionary.Add(StringTable.GetString(32904), (fpxx.dzsyh == null) ? "" : fpxx.dzsyh);
			dictionary.Add(StringTable.GetString(32918), (fpxx.kpsxh == null) ? "" : fpxx.kpsxh);
			dictionary.Add(StringTable.GetString(31140), (fpxx.bmbbbh == null) ? "" : fpxx.bmbbbh);
			return dictionary;
		}
	}
}
