/*
 * Parses one XML file of prepared invoices into Djfp records, checking each entry's fields and
 * line items against the allowed tax rates. ParseDjFileManual_DK loads the document and walks each
 * entry node. It copies the party details, totals and remarks into an InvoiceInfo, then builds one
 * field dictionary per line item. The special-invoice type is worked out from the entry's flag and
 * its line rates, and carried from line to line in fpxx_XML.zyfpLx. The first failed check sets
 * errorTip and stops the whole loop, so callers must check errorTip and not rely on the list
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Form;
using App.Invoicing;
using StringTable = ResourceStrings.StringTable;

namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {
        /// <summary>
        /// Returns every entry parsed before the first error. When errorTip is non-empty, the list
        /// may be partial rather than empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public List<DeclarationRecord> ParseDjFileManual_DK(InvoiceType2 fplx, string djFileName, out string errorTip, string sqslv, ZYFP_LX zyfplx)
		{
            errorTip = "";
			List<DeclarationRecord> list = new List<DeclarationRecord>();
			InvoiceDataMapper invoiceService = new InvoiceDataMapper();
			// list2 is the set of rates allowed for sqslv. Every line's parsed rate must be in it,
			// and the entry-level flag check uses it too.
			List<double> list2 = invoiceService.GetTaxRates(sqslv, false, false);
			string xml = djFileName;
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				// With no resolver, Load does not fetch external entities or DTDs that the file
				// refers to.
				xmlDocument.XmlResolver = null;
				// A missing or malformed file throws here and lands in the catch block, which
				// returns the empty list with a prefixed message.
				xmlDocument.Load(xml);
				XmlNodeList xmlNodeList = xmlDocument.SelectNodes(StringTable.KKhhxK0eFw(49176));
				// A file with no entry nodes is reported through errorTip and yields an empty list
				// rather than an exception.
				if(xmlNodeList == null || xmlNodeList.Count == 0)
				{
					errorTip = StringTable.KKhhxK0eFw(42684);
					return list;
				}
				// list3 collects the distinct rates of the current entry's lines. It decides
				// whether the entry gets a single sLv value.
				List<double> list3 = new List<double>();
				// If the separator is absent, LastIndexOf returns -1, so the start index is 0 and
				// the whole path is kept. Every Djfp from this file gets the same name.
				string fileName = djFileName.Substring(djFileName.LastIndexOf(StringTable.KKhhxK0eFw(9782)) + 1);
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					// The list is cleared for each entry so that rates from the previous invoice
					// do not affect this one's sLv.
					list3.Clear();
					InvoiceInfo fpxx_XML = new InvoiceInfo(fplx, "", "");
					XmlNode xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(42874));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49192), new object[0]);
						// This break leaves the outer loop, so later entries are never read and
						// earlier ones stay in the list.
						break;
					}
					fpxx_XML.gfmc = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(42874)).InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(42942));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49228), new object[0]);
						break;
					}
					fpxx_XML.gfsh = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(42942)).InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43010));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49264), new object[0]);
						break;
					}
					fpxx_XML.gfyhzh = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43010)).InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43086));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49304), new object[0]);
						break;
					}
					fpxx_XML.gfdzdh = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43086)).InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(49344));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49356), new object[0]);
						break;
					}
					fpxx_XML.xfmc = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(49344)).InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(49392));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49404), new object[0]);
						break;
					}
					fpxx_XML.xfsh = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(49392)).InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(49440));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49454), new object[0]);
						break;
					}
					fpxx_XML.xfyhzh = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(49440)).InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(49492));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49508), new object[0]);
						break;
					}
					fpxx_XML.xfdzdh = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(49492)).InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(49548));
					// A non-empty result from qFautL6WRt is used as the error message. An empty
					// one lets the code go on to read the node's text.
					errorTip = CheckNodeNoDot("", xmlNode2, StringTable.KKhhxK0eFw(49548));
					if(errorTip != "")
					{
						break;
					}
					// The total must be non-blank after trimming. The untrimmed text is what gets
					// stored.
					if(xmlNode2.InnerXml.Trim() == "")
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49560), "");
						break;
					}
					fpxx_XML.je = xmlNode2.InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(49616));
					errorTip = CheckNodeNoDot("", xmlNode2, StringTable.KKhhxK0eFw(49616));
					if(errorTip != "")
					{
						break;
					}
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(49630));
					errorTip = CheckNodeNoDot("", xmlNode2, StringTable.KKhhxK0eFw(49630));
					if(errorTip != "")
					{
						break;
					}
					if(xmlNode2.InnerXml.Trim() == "")
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49642), "");
						break;
					}
					fpxx_XML.se = xmlNode2.InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43162));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49698), new object[0]);
						break;
					}
					fpxx_XML.bz = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43162)).InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43222));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49730), new object[0]);
						break;
					}
					fpxx_XML.fhr = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43222)).InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43286));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49764), new object[0]);
						break;
					}
					fpxx_XML.skr = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43286)).InnerXml;
					xmlNode2 = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43462));
					if(xmlNode2 == null)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49798), new object[0]);
						break;
					}
					// When the flag equals this table string, the allowed rates must include 1.0
					// or 0.015. Otherwise the entry fails with the same message used for bad line
					// rates.
					if(xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43462)).InnerXml == StringTable.KKhhxK0eFw(3416))
					{
						if(!list2.Contains(1.0) && !list2.Contains(0.015))
						{
							errorTip = string.Format(StringTable.KKhhxK0eFw(38970), new object[0]);
							break;
						}
					}

                    // The flag text is kept in text because several line-level rate rules below
                    // compare against it.
                    string text = xmlNode.SelectSingleNode(StringTable.KKhhxK0eFw(43462)).InnerXml;
					if (text == StringTable.KKhhxK0eFw(6214))
					{
						// Entries carrying this flag are refused when FLBM_lock.isCes() returns
						// false. They are also refused when the caller's zyfplx is anything other
						// than ZYFP_NULL or CEZS.
						if (!FLBM_lock.isCes())
						{
						    errorTip = string.Format(StringTable.KKhhxK0eFw(43530), new object[0]);
						    break;
						}
						if (zyfplx != ZYFP_LX.ZYFP_NULL && zyfplx != ZYFP_LX.CEZS)
						{
							errorTip = string.Format(StringTable.KKhhxK0eFw(43564), new object[0]);
							break;
						}
						fpxx_XML.zyfpLx = ZYFP_LX.CEZS;
					}
					// An entry with zero item nodes is refused here like one without the node.
					XmlNodeList xmlNodeList2 = xmlNode.SelectNodes(StringTable.KKhhxK0eFw(43596));
					if(xmlNodeList2 == null || xmlNodeList2.Count == 0)
					{
						errorTip = string.Format(StringTable.KKhhxK0eFw(49834), new object[0]);
						break;
					}
					fpxx_XML.Mxxx = new List<Dictionary<InvoiceItemField, string>>();
					foreach (XmlNode xmlNode3 in xmlNodeList2)
					{
						// A fresh dictionary is built per line. Each key is added exactly once,
						// because a second Add of the same key would throw into the catch block.
						Dictionary<InvoiceItemField, string> dictionary = new Dictionary<InvoiceItemField, string>();
						XmlNode xmlNode4 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(43680));
						if(xmlNode4 == null)
						{
							errorTip = string.Format(StringTable.KKhhxK0eFw(49878), new object[0]);
							// This break only leaves the line loop. The errorTip check after the
							// loop carries it out of the entry loop.
							break;
						}
						dictionary.Add(InvoiceItemField.HSBZ, xmlNode4.InnerXml);
						xmlNode4 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(43758));
						if(xmlNode4 == null)
						{
							errorTip = string.Format(StringTable.KKhhxK0eFw(49926), new object[0]);
							break;
						}
						dictionary.Add(InvoiceItemField.KCE, xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(43758)).InnerXml);
						xmlNode4 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(43844));
						if(xmlNode4 == null)
						{
							errorTip = string.Format(StringTable.KKhhxK0eFw(49978), new object[0]);
							break;
						}
						dictionary.Add(InvoiceItemField.MC, xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(43844)).InnerXml);
						xmlNode4 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(43930));
						if(xmlNode4 == null)
						{
							errorTip = string.Format(StringTable.KKhhxK0eFw(50032), new object[0]);
							break;
						}
						dictionary.Add(InvoiceItemField.GG, xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(43930)).InnerXml);
						// These fields have no source node and get fixed defaults. KCE_2 uses the
						// same table string that stands in for an empty code below.
						dictionary.Add(InvoiceItemField.DW, "");
						dictionary.Add(InvoiceItemField.SPSL, "");
						dictionary.Add(InvoiceItemField.KCE_2, StringTable.KKhhxK0eFw(2720));
						dictionary.Add(InvoiceItemField.SPSL_2, "");
						dictionary.Add(InvoiceItemField.SPBH, "");
						xmlNode4 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(44618));
						errorTip = CheckNodeNoDot("", xmlNode4, StringTable.KKhhxK0eFw(44618));
						if(errorTip != "")
						{
							break;
						}
						string text2 = xmlNode4.InnerXml.Trim();
						// An empty code is replaced by the table string before the check below. So
						// a blank code is stored as that string, not as "".
						if(text2 == "")
						{
							text2 = StringTable.KKhhxK0eFw(2720);
						}
						// A code containing this table string is rejected outright. The same
						// string in the quantity decides the SLV value further down.
						if(text2.Contains(StringTable.KKhhxK0eFw(27012)))
						{
							errorTip = StringTable.KKhhxK0eFw(44628);
							break;
						}
						xmlNode4 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(44650));
						errorTip = CheckNodeNoDot("", xmlNode4, StringTable.KKhhxK0eFw(44650));
						if(errorTip != "")
						{
							break;
						}
						// A value equal to the table string is stored as "", so the placeholder
						// never reaches SPMC.
						dictionary.Add(InvoiceItemField.SPMC, xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(44650)).InnerXml.Trim() == StringTable.KKhhxK0eFw(2720) ? "" : xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(44650)).InnerXml.Trim());
						xmlNode4 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(44658));
						errorTip = CheckNodeNoDot("", xmlNode4, StringTable.KKhhxK0eFw(44658));
						if(errorTip != "")
						{
							break;
						}
						dictionary.Add(InvoiceItemField.SPJE, xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(44658)).InnerXml.Trim() == StringTable.KKhhxK0eFw(2720) ? "" : xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(44658)).InnerXml.Trim());
						xmlNode4 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(44666));
						errorTip = CheckNodeNoDot("", xmlNode4, StringTable.KKhhxK0eFw(44666));
						if(errorTip != "")
						{
							break;
						}
						if(xmlNode4.InnerXml.Trim() == "")
						{
							errorTip = string.Format(StringTable.KKhhxK0eFw(44674), "");
							break;
						}
						// text3 must be non-blank. It is stored as SL, and it also chooses SLV.
						string text3 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(44666)).InnerXml.Trim();
						xmlNode4 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(44608));
						errorTip = CheckNodeNoDot("", xmlNode4, StringTable.KKhhxK0eFw(44608));
						if(errorTip != "")
						{
							break;
						}
						string text4 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(44608)).InnerXml.Trim();
						// text4 is parsed as the line's rate. Text that does not parse fails with
						// the general rate message.
						double num = -1.0;
						if(double.TryParse(text4, out num))
						{
							// For a CPY invoice, every line must have a zero rate.
							if(num != 0.0 && zyfplx == ZYFP_LX.CPY)
							{
								errorTip = string.Format(StringTable.KKhhxK0eFw(44744), "");
								break;
							}
							// Rate 0.015 is only accepted when the entry flag equals the table
							// string. Rate 0.05 with that flag is refused on PTFP invoices.
							if(num == 0.015 && text != StringTable.KKhhxK0eFw(3416))
							{
								errorTip = string.Format(StringTable.KKhhxK0eFw(44776), "");
								break;
							}
							if(num == 0.05 && text == StringTable.KKhhxK0eFw(3416) && fplx == InvoiceType2.PTFP)
							{
								errorTip = string.Format(StringTable.KKhhxK0eFw(44820), "");
								break;
							}
							// The first qualifying line fixes zyfpLx, and later lines must agree.
							// Example: line one has 0.015 and sets JZJS. Line two has 0.05, which
							// needs HYSY or ZYFP_NULL, so it fails with 44866.
							if(num == 0.015 && text == StringTable.KKhhxK0eFw(3416))
							{
								if(fpxx_XML.zyfpLx == ZYFP_LX.JZJS || fpxx_XML.zyfpLx == ZYFP_LX.ZYFP_NULL)
								{
									fpxx_XML.zyfpLx = ZYFP_LX.JZJS;
								}
								else
								{
									errorTip = string.Format(StringTable.KKhhxK0eFw(44866), "");
									break;
								}
							}
							if(num == 0.05 && text == StringTable.KKhhxK0eFw(3416))
							{
								if(fpxx_XML.zyfpLx == ZYFP_LX.HYSY || fpxx_XML.zyfpLx == ZYFP_LX.ZYFP_NULL)
								{
									fpxx_XML.zyfpLx = ZYFP_LX.HYSY;
								}
								else
								{
									errorTip = string.Format(StringTable.KKhhxK0eFw(44866), "");
									break;
								}
							}
							// The rate is recorded before the final check. On failure the entry is
							// abandoned anyway, so the extra value does no harm.
							if(!list3.Contains(num))
							{
								list3.Add(num);
							}
							// The rate must be allowed for sqslv, must not be zero on ZZSFP, and
							// must match a HYSY (0.05) or JZJS (0.015) type set by an earlier
							// line.
							if(!list2.Contains(num) || (num == 0.0 && fplx == InvoiceType2.ZZSFP) || ((fpxx_XML.zyfpLx == ZYFP_LX.HYSY && num != 0.05) || (fpxx_XML.zyfpLx == ZYFP_LX.JZJS && num != 0.015)))
							{
								errorTip = string.Format(StringTable.KKhhxK0eFw(38970), "");
								break;
							}
						}
						else
						{
							errorTip = string.Format(StringTable.KKhhxK0eFw(38970), "");
							break;
						}
						xmlNode4 = xmlNode3.SelectSingleNode(StringTable.KKhhxK0eFw(50086));
						errorTip = CheckNodeNoDot("", xmlNode4, StringTable.KKhhxK0eFw(50086));
						if(errorTip != "")
						{
							break;
						}
						// The line tax must be non-blank. The untrimmed text is stored as SE_2,
						// while the rate text goes into SE.
						if(xmlNode4.InnerXml.Trim() == "")
						{
							errorTip = string.Format(StringTable.KKhhxK0eFw(50094), "");
							break;
						}
						string se = xmlNode4.InnerXml;
						dictionary.Add(InvoiceItemField.SL, text3);
						// SLV takes one of two table strings, depending on whether the quantity
						// text contains the same string that disqualifies a code.
						dictionary.Add(InvoiceItemField.SLV, text3.Contains(StringTable.KKhhxK0eFw(27012)) ? StringTable.KKhhxK0eFw(6246) : StringTable.KKhhxK0eFw(2720));
						dictionary.Add(InvoiceItemField.SE, text4);
						dictionary.Add(InvoiceItemField.SE_2, se);
						dictionary.Add(InvoiceItemField.GGXH, "");
						dictionary.Add(InvoiceItemField.LSLBS, StringTable.KKhhxK0eFw(9866));
						dictionary.Add(InvoiceItemField.SPBM, text2);
						fpxx_XML.Mxxx.Add(dictionary);
					}
					// This passes on an error raised inside the line loop, which only broke out of
					// that inner loop.
					if(errorTip != "")
					{
						break;
					}
					// One distinct rate gives the entry a formatted sLv. For example, lines at
					// 0.05 and 0.05 give one value, but 0.05 and 0.0 give "". No lines at all also
					// give "".
					if(list3.Count == 1)
					{
						fpxx_XML.sLv = list3[0].ToString(StringTable.KKhhxK0eFw(7570));
					}
					else
					{
						fpxx_XML.sLv = "";
					}
					// The record is added only after all of the entry's lines have passed. A
					// failed entry never appears in the list.
					DeclarationRecord item = new DeclarationRecord("")
					{
						File = fileName,
						Fpxx = fpxx_XML
					};
					list.Add(item);
				}
			}
			catch (Exception ex)
			{
				// Any exception, including a duplicate dictionary key or a missing node, is
				// reported through errorTip and logged. Entries added before it are still
				// returned.
				errorTip = StringTable.KKhhxK0eFw(49154) + ex.Message;
                this.log.Error(ex.Message);
			}
			return list;
		}
    }
}
