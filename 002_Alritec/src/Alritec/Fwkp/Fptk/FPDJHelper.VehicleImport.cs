/*
 * Turns an XML export into Djfp records, checking each entry field by field and keeping only the
 * entries that pass. ParseJDCDjFile loads the file and selects the entry nodes with an XPath taken
 * from StringTable. Each entry then goes through a fixed, nested chain of element lookups and
 * value checks, and the first check that fails writes a timestamped line to the shared
 * AutoImport.writer and drops that entry. An entry that passes every check becomes a Djfp carrying
 * its InvoiceInfo and the source file name. The method also uses the class members DjhHex,
 * taxCard, log, IsFlbmDisabled, IsValidTaxCode, ResolveTaxCodes and the Max*ByteCount limits from
 * the rest of FPDJHelper.
 */
using Alritec.Fwkp.BusinessObject;
using Alritec.Fwkp.Fptk.Form;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.CompilerServices;
using App.Invoicing;
using ResourceStrings;
using Alritec.Framework.Plugin.Core.Util;

namespace Alritec.Fwkp.Fptk
{
	public partial class FPDJHelper
	{
		/// <summary>
		/// Returns the entries of djFileName that passed every check, in document order. The list
		/// is never null: it is empty when the file has no entries and partial when an exception
		/// stops the run. errorTip reports either a file-level failure or the message of the last
		/// entry examined, and is empty when that last entry was accepted. sqslv is passed only to
		/// GetTaxRates to build the set of allowed rates.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<DeclarationRecord> ParseJDCDjFile(string djFileName, out string errorTip, string sqslv)
		{
			// An out parameter must be assigned on every path, including the early return and the
			// catch, so it starts empty.
			errorTip = "";

			// This list is created before the try, so the catch can still return the entries
			// gathered before an exception.
			List<DeclarationRecord> djfp = new List<DeclarationRecord>();
			InvoiceDataMapper invoiceService = new InvoiceDataMapper();
			// The rate list is built once per file, not once per entry. The rate check near the
			// end of the chain accepts an entry only if its parsed rate is an element of this
			// list.
			List<double> showsl = invoiceService.GetTaxRates(sqslv, false, true);
			try
			{
				XmlDocument doc = new XmlDocument();
				// XmlDocument.Load throws on a missing file or malformed XML. The catch below
				// handles that, so a file that cannot be loaded returns an empty list with
				// errorTip set.
				doc.Load(djFileName);
				XmlNodeList nodeList = doc.SelectNodes(StringTable.GetString(37734));
				// SelectNodes returns an empty list rather than null when nothing matches, but
				// both cases are treated as a file with no entries. That case is logged and ends
				// the method before any entry is read.
				if (nodeList == null || nodeList.Count == 0)
				{
					errorTip = StringTable.GetString(37766);
					// Log lines before an entry number is known use the two-slot format 37832
					// (clock time, message). The time comes from taxCard.TaxClock formatted with
					// pattern 6728.
					Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(37832), taxCard.TaxClock.ToString(StringTable.GetString(6728)), errorTip));
					return djfp;
				}
				// Keeps only the text after the last separator found by LastIndexOf. If no
				// separator is present, LastIndexOf returns -1 and the +1 makes the Substring
				// start at 0, so the whole path is kept. Every Djfp built from this file shares
				// this value.
				string fileName = djFileName.Substring(djFileName.LastIndexOf(StringTable.GetString(9782)) + 1);
				foreach (XmlNode xmlNode in nodeList)
				{
					// Both values are reset for each entry, so a message or number left over from
					// the previous entry never leaks into this one.
					errorTip = "";
					// DjhHex is a class member rather than a local. Clearing it here means log
					// lines written after this point always carry the current entry's number, or
					// an empty one if the number has not been read yet.
					DjhHex = "";
					// The entry number must be present and non-blank. Whitespace-only text counts
					// as blank because of the Trim below. Failures at this stage are logged
					// without a number because none exists yet.
					XmlNode ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(9128));
					if (ff_node1 == null)
					{
						errorTip = string.Format(StringTable.GetString(37892));
						Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(37832), taxCard.TaxClock.ToString(StringTable.GetString(6728)), errorTip));
					}
					else if (ff_node1.InnerXml.Trim() == "")
					{
						errorTip = string.Format(StringTable.GetString(37940));
						Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(37832), taxCard.TaxClock.ToString(StringTable.GetString(6728)), errorTip));
					}
					else
					{
						// The untrimmed InnerXml is kept as the entry number. It becomes DjhHex
						// for later log lines, Djfp's constructor argument and fpxx.xsdjbh.
						string hex_djh_hx = ff_node1.InnerXml;
						DjhHex = hex_djh_hx;
						ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(5362));
						if (ff_node1 == null)
						{
							errorTip = string.Format(StringTable.GetString(37990), hex_djh_hx);
							// From here on, log lines use the three-slot format 38046: time, entry
							// number, message.
							Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
						}
						else
						{
							// The code (5362) and the number (5374) are only checked for presence.
							// Their text is passed unchanged to the InvoiceInfo constructor below.
							string ff_fpdm = xmlNode.SelectSingleNode(StringTable.GetString(5362)).InnerXml;
							ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(5374));
							if (ff_node1 == null)
							{
								errorTip = string.Format(StringTable.GetString(38112), hex_djh_hx);
								Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
							}
							else
							{
								string ff_fphm = xmlNode.SelectSingleNode(StringTable.GetString(5374)).InnerXml;
								// The record is created as soon as code and number are known,
								// always with type InvoiceType2.JDCFP. Later steps fill its other
								// fields, and it is added to the result only if every remaining
								// check passes.
								InvoiceInfo fpxx = new InvoiceInfo(InvoiceType2.JDCFP, ff_fpdm, ff_fphm);
								ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(40374));
								if (ff_node1 == null)
								{
									errorTip = string.Format(StringTable.GetString(40390), hex_djh_hx);
									Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
								}
								else
								{
									fpxx.gfmc = xmlNode.SelectSingleNode(StringTable.GetString(40374)).InnerXml;
									// When IsFlbmDisabled returns false, eight more elements are
									// required and checked. When it returns true, those elements
									// are not read at all and the four fields they feed are set to
									// empty strings in the else branch.
									if (!IsFlbmDisabled())
									{
										ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(38168));
										if (ff_node1 == null)
										{
											errorTip = string.Format(StringTable.GetString(38186), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										fpxx.bmbbbh = xmlNode.SelectSingleNode(StringTable.GetString(38168)).InnerXml;
										// The version must be non-empty, and its size as measured
										// by ToolUtil.GetByteCount must not exceed
										// MaxVersionByteCount. Whitespace is not trimmed here, so
										// a single space counts as non-empty.
										if (fpxx.bmbbbh == "" || ToolUtil.GetByteCount(fpxx.bmbbbh) > MaxVersionByteCount)
										{
											errorTip = string.Format(StringTable.GetString(38248), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}

										ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(39594));
										if (ff_node1 == null)
										{
											errorTip = string.Format(StringTable.GetString(40450), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										// fw_str is validated by IsValidTaxCode. It is also used
										// later to decide the rate rule at 185 and is stored in
										// fpxx.zyspmc.
										string fw_str = ff_node1.InnerXml;
										if (!this.IsValidTaxCode(fw_str))
										{
											errorTip = string.Format(StringTable.GetString(39662), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(39682));
										if (ff_node1 == null)
										{
											errorTip = string.Format(StringTable.GetString(39694), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										string djfile_skfplxdm = ff_node1.InnerXml;
										// This value has no format rule, only a size limit of
										// MaxGoodsNameByteCount as measured by
										// ToolUtil.GetByteCount. An empty value passes.
										if (ToolUtil.GetByteCount(djfile_skfplxdm) > MaxGoodsNameByteCount)
										{
											errorTip = string.Format(StringTable.GetString(39750), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(39776));
										if (ff_node1 == null)
										{
											errorTip = string.Format(StringTable.GetString(39792), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										string djfile_sjlydm = ff_node1.InnerXml.ToString();
										// Only three values are accepted: empty, string 2720 or
										// string 3416. An empty value is then replaced by 2720, so
										// the later steps never see an empty djfile_sjlydm.
										if (djfile_sjlydm != "" && djfile_sjlydm != StringTable.GetString(2720) && djfile_sjlydm != StringTable.GetString(3416))
										{
											errorTip = string.Format(StringTable.GetString(39852), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										if (djfile_sjlydm == "")
										{
											djfile_sjlydm = StringTable.GetString(2720);
										}
										ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(39884));
										if (ff_node1 == null)
										{
											errorTip = string.Format(StringTable.GetString(39902), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										string shbzm = ff_node1.InnerXml;
										// shbzm is limited to MaxGoodsRemarkByteCount. It may be
										// rewritten by ResolveTaxCodes before it is stored.
										if (ToolUtil.GetByteCount(shbzm) > MaxGoodsRemarkByteCount)
										{
											errorTip = string.Format(StringTable.GetString(39964), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(39996));
										if (ff_node1 == null)
										{
											errorTip = string.Format(StringTable.GetString(40010), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										string zsbm = ff_node1.InnerXml;
										// zsbm must be empty or one of four StringTable values
										// (2720, 3416, 6214, 7596). Anything else rejects the
										// entry.
										if (zsbm != StringTable.GetString(2720) && zsbm != StringTable.GetString(3416) && zsbm != StringTable.GetString(6214) && zsbm != StringTable.GetString(7596) && zsbm != "")
										{
											errorTip = string.Format(StringTable.GetString(40068), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(40506));
										string hj = ff_node1 == null ? null : ff_node1.InnerXml;
										if (ff_node1 == null)
										{
											errorTip = string.Format(StringTable.GetString(40520), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										// When fw_str starts with string 4960, the rate in hj must
										// be numerically zero. For example, "0.00" passes, "0.13"
										// is rejected. If the rate is zero, the next check forces
										// zsbm to value 6214, whatever the file said. A blank or
										// non-numeric rate is left to the rate checks further down.
										if (fw_str.StartsWith(StringTable.GetString(4960)) && double.TryParse(hj, out double hjRate) && hjRate != 0)
										{
											errorTip = string.Format(StringTable.GetString(38970), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											continue;
										}
										if (fw_str.StartsWith(StringTable.GetString(4960)) && double.TryParse(hj, out hjRate) && hjRate == 0)
										{
											zsbm = StringTable.GetString(6214);
										}

										// ResolveTaxCodes receives the rate text and may overwrite
										// zsbm, shbzm and djfile_sjlydm through ref. The values
										// stored below are therefore its output, not the raw file
										// values. Element 40506 is known to exist here because of
										// the null check at 179.
										ResolveTaxCodes(xmlNode.SelectSingleNode(StringTable.GetString(40506)).InnerXml, ref zsbm, ref shbzm, ref djfile_sjlydm);

										fpxx.zyspmc = fw_str;
										// Two values are packed into one field, joined by
										// separator 21200, in a fixed order: djfile_skfplxdm then
										// shbzm, and for skr, djfile_sjlydm then zsbm. Code that
										// reads these fields must split on the same separator and
										// expect the same order.
										fpxx.zyspsm = djfile_skfplxdm + StringTable.GetString(21200) + shbzm;
										fpxx.skr = djfile_sjlydm + StringTable.GetString(21200) + zsbm;
									}
									else
									{
										fpxx.bmbbbh = "";
										fpxx.zyspmc = "";
										fpxx.zyspsm = "";
										fpxx.skr = "";
									}

									// From here to 362, each element only has to be present. Its
									// InnerXml is copied unchanged, with no trimming, and a
									// missing element logs and drops the entry.
									ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(40578));
									if (ff_node1 == null)
									{
										errorTip = string.Format(StringTable.GetString(40592), hex_djh_hx);
										Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
									}
									else
									{
										// InnerXml returns markup, not plain text, so escaped
										// characters stay escaped. An element whose text is "A&B"
										// is stored as "A&amp;B".
										fpxx.sfzhm = xmlNode.SelectSingleNode(StringTable.GetString(40578)).InnerXml;
										ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(40650));
										if (ff_node1 == null)
										{
											errorTip = string.Format(StringTable.GetString(40668), hex_djh_hx);
											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
										}
										else
										{
											fpxx.gfsh = xmlNode.SelectSingleNode(StringTable.GetString(40650)).InnerXml;
											ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(40730));
											if (ff_node1 == null)
											{
												errorTip = string.Format(StringTable.GetString(40742), hex_djh_hx);
												Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
											}
											else
											{
												// Presence is the only rule for this field. An empty
												// element passes and is stored as an empty string.
												fpxx.cllx = xmlNode.SelectSingleNode(StringTable.GetString(40730)).InnerXml;
												ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(40798));
												if (ff_node1 == null)
												{
													errorTip = string.Format(StringTable.GetString(40810), hex_djh_hx);
													Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
												}
												else
												{
													fpxx.cpxh = xmlNode.SelectSingleNode(StringTable.GetString(40798)).InnerXml;
													ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(40866));
													if (ff_node1 == null)
													{
														errorTip = string.Format(StringTable.GetString(40874), hex_djh_hx);
														Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
													}
													else
													{
														fpxx.cd = xmlNode.SelectSingleNode(StringTable.GetString(40866)).InnerXml;
														ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(40926));
														if (ff_node1 == null)
														{
															errorTip = string.Format(StringTable.GetString(40938), hex_djh_hx);
															Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
														}
														else
														{
															// The order of these lookups only decides which
															// missing element is reported first. Every element
															// in the chain is required before the amount checks
															// begin.
															fpxx.hgzh = xmlNode.SelectSingleNode(StringTable.GetString(40926)).InnerXml;
															ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(40994));
															if (ff_node1 == null)
															{
																errorTip = string.Format(StringTable.GetString(41010), hex_djh_hx);
																Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
															}
															else
															{
																fpxx.jkzmsh = xmlNode.SelectSingleNode(StringTable.GetString(40994)).InnerXml;
																ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41070));
																if (ff_node1 == null)
																{
																	errorTip = string.Format(StringTable.GetString(41082), hex_djh_hx);
																	Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																}
																else
																{
																	fpxx.sjdh = xmlNode.SelectSingleNode(StringTable.GetString(41070)).InnerXml;
																	ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41138));
																	if (ff_node1 == null)
																	{
																		errorTip = string.Format(StringTable.GetString(41152), hex_djh_hx);
																		Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																	}
																	else
																	{
																		fpxx.fdjhm = xmlNode.SelectSingleNode(StringTable.GetString(41138)).InnerXml;
																		ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41210));
																		if (ff_node1 == null)
																		{
																			errorTip = string.Format(StringTable.GetString(41226), hex_djh_hx);
																			Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																		}
																		else
																		{
																			fpxx.clsbdh = xmlNode.SelectSingleNode(StringTable.GetString(41210)).InnerXml;
																			ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41286));
																			if (ff_node1 == null)
																			{
																				errorTip = string.Format(StringTable.GetString(41294), hex_djh_hx);
																				Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																			}
																			else
																			{
																				fpxx.xfdh = xmlNode.SelectSingleNode(StringTable.GetString(41286)).InnerXml;
																				ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41346));
																				if (ff_node1 == null)
																				{
																					errorTip = string.Format(StringTable.GetString(41354), hex_djh_hx);
																					Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																				}
																				else
																				{
																					fpxx.xfzh = xmlNode.SelectSingleNode(StringTable.GetString(41346)).InnerXml;
																					ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41406));
																					if (ff_node1 == null)
																					{
																						errorTip = string.Format(StringTable.GetString(41414), hex_djh_hx);
																						Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																					}
																					else
																					{
																						fpxx.xfdz = xmlNode.SelectSingleNode(StringTable.GetString(41406)).InnerXml;
																						ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41466));
																						if (ff_node1 == null)
																						{
																							errorTip = string.Format(StringTable.GetString(41478), hex_djh_hx);
																							Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																						}
																						else
																						{
																							fpxx.xfyh = xmlNode.SelectSingleNode(StringTable.GetString(41466)).InnerXml;
																							ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41534));
																							if (ff_node1 == null)
																							{
																								errorTip = string.Format(StringTable.GetString(41542), hex_djh_hx);
																								Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																							}
																							else
																							{
																								// Like the fields before it, this one is copied with
																								// no length or content limit. Any size rule must be
																								// enforced by whatever consumes fpxx.
																								fpxx.dw = xmlNode.SelectSingleNode(StringTable.GetString(41534)).InnerXml;
																								ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41594));
																								if (ff_node1 == null)
																								{
																									errorTip = string.Format(StringTable.GetString(41606), hex_djh_hx);
																									Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																								}
																								else
																								{
																									fpxx.xcrs = xmlNode.SelectSingleNode(StringTable.GetString(41594)).InnerXml;
																									ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41662));
																									if (ff_node1 == null)
																									{
																										errorTip = string.Format(StringTable.GetString(41678), hex_djh_hx);
																										Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																									}
																									else
																									{
																										fpxx.sccjmc = xmlNode.SelectSingleNode(StringTable.GetString(41662)).InnerXml;
																										ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41738));
																										if (ff_node1 == null)
																										{
																											errorTip = string.Format(StringTable.GetString(41750), hex_djh_hx);
																											// The amount must be present, non-blank, parse as a
																											// decimal and not be zero. Negative values pass. For
																											// example, "-50.00" is accepted while "0" and "0.00"
																											// are rejected.
																											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																										}
																										else if (ff_node1.InnerXml.Trim() == "")
																										{
																											errorTip = string.Format(StringTable.GetString(41806), hex_djh_hx);
																											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																										}
																										else if (!decimal.TryParse(ff_node1.InnerText.Trim(), out decimal d1))
																										{
																											errorTip = string.Format(StringTable.GetString(41862), hex_djh_hx);
																											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																										}
																										else if (d1 == 0)
																										{
																											errorTip = string.Format(StringTable.GetString(41920), hex_djh_hx);
																											Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																										}
																										else
																										{
																											// The stored amount is the trimmed InnerXml, while
																											// the check above parsed InnerText. The total check
																											// later re-parses the stored string with
																											// decimal.Parse.
																											fpxx.je = xmlNode.SelectSingleNode(StringTable.GetString(41738)).InnerXml.Trim();
																											ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(41976));
																											if (ff_node1 == null)
																											{
																												errorTip = string.Format(StringTable.GetString(41990), hex_djh_hx);
																												Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																											}
																											else if (ff_node1.InnerXml.Trim() == "")
																											{
																												errorTip = string.Format(StringTable.GetString(42048), hex_djh_hx);
																												Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																											}
																											else if (!decimal.TryParse(ff_node1.InnerText.Trim(), out decimal d2))
																											{
																												errorTip = string.Format(StringTable.GetString(42106), hex_djh_hx);
																												Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																											}
																											else
																											{
																												fpxx.se = xmlNode.SelectSingleNode(StringTable.GetString(41976)).InnerXml.Trim();
																												ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(40506));
																												if (ff_node1 == null)
																												{
																													errorTip = string.Format(StringTable.GetString(40520), hex_djh_hx);
																													Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																												}
																												else if (ff_node1.InnerXml.Trim() == "")
																												{
																													errorTip = string.Format(StringTable.GetString(42166), hex_djh_hx);
																													Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																												}
																												else if (!decimal.TryParse(ff_node1.InnerText.Trim(), out decimal d3))
																												{
																													errorTip = string.Format(StringTable.GetString(42224), hex_djh_hx);
																													Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																												}
																												else
																												{
																													fpxx.sLv = xmlNode.SelectSingleNode(StringTable.GetString(40506)).InnerXml.Trim();
																													// The rate is compared as a double against the list
																													// from GetTaxRates. For example, if that list holds
																													// 0.13 and 0.09, a rate of "0.06" is rejected. The
																													// error reuses message 38970 from the rule at 185.
																													if (double.TryParse(fpxx.sLv, out double slv) && showsl.Contains(slv) == false)
																													{
																														errorTip = string.Format(StringTable.GetString(38970), hex_djh_hx);
																														Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																													}
																													else
																													{
																														ff_node1 = xmlNode.SelectSingleNode(StringTable.GetString(39090));
																														if (ff_node1 == null)
																														{
																															errorTip = string.Format(StringTable.GetString(39102), hex_djh_hx);
																															Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																														}
																														else if (ff_node1.InnerXml.Trim() == "")
																														{
																															errorTip = string.Format(StringTable.GetString(42284), hex_djh_hx);
																															Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																														}
																														else if (!decimal.TryParse(ff_node1.InnerText.Trim(), out decimal d4))
																														{
																															errorTip = string.Format(StringTable.GetString(39158), hex_djh_hx);
																															Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																														}
																														else if (d4 == 0)
																														{
																															errorTip = string.Format(StringTable.GetString(42340), hex_djh_hx);
																															Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																														}
																														else if (decimal.Compare(decimal.Add(decimal.Parse(fpxx.je), decimal.Parse(fpxx.se)), d4) != 0)
																														{
																															errorTip = string.Format(StringTable.GetString(42396), hex_djh_hx);
																															Alritec.Fwkp.Fptk.Form.AutoImport.writer.WriteLine(string.Format(StringTable.GetString(38046), taxCard.TaxClock.ToString(StringTable.GetString(6728)), DjhHex, errorTip));
																														}
																														else
																														{
																															if (!string.IsNullOrEmpty(errorTip))
																															{
																																continue;
																															}
																															if (errorTip != "")
																															{
																																continue;
																															}
																															// The entry number is used both as Djfp's
																															// constructor argument and as fpxx.xsdjbh. File
																															// records which export the entry came from.
																															DeclarationRecord djf = new DeclarationRecord(hex_djh_hx);
																															fpxx.xsdjbh = hex_djh_hx;
																															djf.File = fileName;
																															djf.Fpxx = fpxx;
																															djfp.Add(djf);
																														}
																													}
																												}
																											}
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception stops the whole run, including the remaining entries. errorTip is
				// replaced by prefix 40352 plus the exception message, which is logged and shown
				// in a message box titled 33140.
				errorTip = StringTable.GetString(40352) + ex.Message;

				log.Error(ex.Message);
				MessageManager.ShowMsgBox(StringTable.GetString(33140), new string[] { errorTip });
			}
			// Reached after a full loop and after an exception alike, so the caller always
			// receives the entries accepted so far. A non-empty errorTip shows that something
			// failed.
			return djfp;
		}
	}
}
