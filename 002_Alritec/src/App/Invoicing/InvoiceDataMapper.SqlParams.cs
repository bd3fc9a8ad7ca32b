/*
 * Turns one InvoiceInfo into name-to-value maps that are handed to database statements.
 * BuildInvoiceParams and BuildInvoiceSummaryParams each return a single map for the whole invoice.
 * AddItemParamSets appends one map per line item to lists owned by the caller, alongside the
 * statement text. Every parameter name is looked up in ResourceStrings.StringTable by number, and
 * all three builders reuse many of the same numbers, so a given name means the same slot wherever
 * it appears. None of the methods changes the invoice or the item maps; the only state they share
 * is the two lists that AddItemParamSets fills.
 */
using System;
using System.Collections.Generic;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.BusinessObject;

namespace App.Invoicing
{
    internal partial class InvoiceDataMapper : App.InvoiceServices.IInvoiceService
	{
        /// <summary>
        /// Builds a fresh map of every parameter for the whole-invoice statement, taking the
        /// parties, carrier fields and flags straight from the invoice and writing fixed blanks
        /// where this layout has no source field.
        /// </summary>
        private Dictionary<string, object> BuildInvoiceParams(InvoiceInfo invoice)
        {
            // Dictionary.Add throws ArgumentException when a key is already present, so every
            // string-table number used below must resolve to a distinct name, or the build fails
            // part way.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(ResourceStrings.StringTable.GetString(23468), Alritec.Fwkp.BusinessObject.Invoice.FPLX2Str(invoice.fplx));
            parameters.Add(ResourceStrings.StringTable.GetString(24006), invoice.fpdm);
            parameters.Add(ResourceStrings.StringTable.GetString(23994), invoice.fphm);
            // This slot is always blank here, while BuildInvoiceSummaryParams fills the same name
            // from invoice.hxm.
            parameters.Add(ResourceStrings.StringTable.GetString(31038), "");
            parameters.Add(ResourceStrings.StringTable.GetString(30930), invoice.xsdjbh);
            parameters.Add(ResourceStrings.StringTable.GetString(23496), ToolUtil.FormatDateTimeEx(invoice.kprq));
            parameters.Add(ResourceStrings.StringTable.GetString(23636), invoice.cyrmc);
            parameters.Add(ResourceStrings.StringTable.GetString(23624), invoice.cyrnsrsbh);
            // The party names and tax numbers here come from spfmc, spfnsrsbh and the cyr fields;
            // the summary builder fills these same four names from gfmc, gfsh, xfmc and xfsh
            // instead.
            parameters.Add(ResourceStrings.StringTable.GetString(23568), invoice.spfmc);
            parameters.Add(ResourceStrings.StringTable.GetString(23556), invoice.spfnsrsbh);
            parameters.Add(ResourceStrings.StringTable.GetString(30946), invoice.jmbbh);
            parameters.Add(ResourceStrings.StringTable.GetString(30714), invoice.mw);
            parameters.Add(ResourceStrings.StringTable.GetString(31180), "");
            parameters.Add(ResourceStrings.StringTable.GetString(30734), invoice.shrmc);
            parameters.Add(ResourceStrings.StringTable.GetString(30778), invoice.shrnsrsbh);
            parameters.Add(ResourceStrings.StringTable.GetString(30846), invoice.fhrmc);
            parameters.Add(ResourceStrings.StringTable.GetString(30786), invoice.fhrnsrsbh);
            parameters.Add(ResourceStrings.StringTable.GetString(30862), invoice.qyd);
            parameters.Add(ResourceStrings.StringTable.GetString(31190), invoice.yshwxx);
            parameters.Add(ResourceStrings.StringTable.GetString(23532), invoice.je);
            // An empty sLv, or one equal to the string-table value 32324, is stored as a database
            // null rather than as text. A null sLv fails both comparisons and reaches the else
            // branch, so it is also stored as null.
            if (invoice.sLv == "" || invoice.sLv == ResourceStrings.StringTable.GetString(32324)) {
                parameters.Add(ResourceStrings.StringTable.GetString(3860), null);
            } else {
                parameters.Add(ResourceStrings.StringTable.GetString(3860), invoice.sLv);
            }

            parameters.Add(ResourceStrings.StringTable.GetString(23544), invoice.se);
            parameters.Add(ResourceStrings.StringTable.GetString(30702), invoice.kpjh);
            parameters.Add(ResourceStrings.StringTable.GetString(27910), invoice.jqbh);
            parameters.Add(ResourceStrings.StringTable.GetString(30798), invoice.czch);
            parameters.Add(ResourceStrings.StringTable.GetString(30906), invoice.ccdw);
            parameters.Add(ResourceStrings.StringTable.GetString(30894), invoice.zgswjgdm);
            parameters.Add(ResourceStrings.StringTable.GetString(30878), invoice.zgswjgmc);
            parameters.Add(ResourceStrings.StringTable.GetString(23674), invoice.bz);
            parameters.Add(ResourceStrings.StringTable.GetString(23734), invoice.kpr);
            parameters.Add(ResourceStrings.StringTable.GetString(23714), invoice.skr);
            parameters.Add(ResourceStrings.StringTable.GetString(23724), invoice.fhr);
            parameters.Add(ResourceStrings.StringTable.GetString(31022), invoice.zyspmc);
            parameters.Add(ResourceStrings.StringTable.GetString(3870), invoice.zyspsm);
            parameters.Add(ResourceStrings.StringTable.GetString(30982), invoice.dybz);
            // Only whether Qdxx is present is stored, as a boolean; its content is not written.
            parameters.Add(ResourceStrings.StringTable.GetString(31264), invoice.Qdxx != null);
            parameters.Add(ResourceStrings.StringTable.GetString(23764), invoice.zfbz);
            parameters.Add(ResourceStrings.StringTable.GetString(30970), invoice.bsbz);
            parameters.Add(ResourceStrings.StringTable.GetString(30994), invoice.xfbz);
            parameters.Add(ResourceStrings.StringTable.GetString(27964), invoice.jym);
            parameters.Add(ResourceStrings.StringTable.GetString(30960), invoice.bsq);
            parameters.Add(ResourceStrings.StringTable.GetString(31070), invoice.ssyf);
            parameters.Add(ResourceStrings.StringTable.GetString(31006), invoice.redNum);
            parameters.Add(ResourceStrings.StringTable.GetString(31056), invoice.yysbz);
            // A keyFlagNo of zero blanks both keyFlagNo and invQryNo. For any other value both are
            // written as decimal strings, for example 12 becomes "12", even if invQryNo itself is
            // zero.
            if (invoice.keyFlagNo == 0UL) {
                parameters.Add(ResourceStrings.StringTable.GetString(31082), "");
                parameters.Add(ResourceStrings.StringTable.GetString(31094), "");
            } else {
                parameters.Add(ResourceStrings.StringTable.GetString(31082), invoice.keyFlagNo.ToString());
                parameters.Add(ResourceStrings.StringTable.GetString(31094), invoice.invQryNo.ToString());
            }

            // These eight names always receive an empty string, so the columns hold empty text
            // rather than null.
            parameters.Add(ResourceStrings.StringTable.GetString(30762), "");
            parameters.Add(ResourceStrings.StringTable.GetString(30830), "");
            parameters.Add(ResourceStrings.StringTable.GetString(30808), "");
            parameters.Add(ResourceStrings.StringTable.GetString(29320), "");
            parameters.Add(ResourceStrings.StringTable.GetString(30920), "");
            parameters.Add(ResourceStrings.StringTable.GetString(30750), "");
            parameters.Add(ResourceStrings.StringTable.GetString(30818), "");
            parameters.Add(ResourceStrings.StringTable.GetString(21648), "");
            parameters.Add(ResourceStrings.StringTable.GetString(30722), invoice.sfzhm);
            // Both the name and the value come from the string table, so every invoice gets the
            // same constant in this slot.
            parameters.Add(ResourceStrings.StringTable.GetString(32834), ResourceStrings.StringTable.GetString(32846));
            parameters.Add(ResourceStrings.StringTable.GetString(31104), invoice.bszt);
            // A null sign is stored as an empty string; the cast to object makes the comparison a
            // plain reference check.
            parameters.Add(ResourceStrings.StringTable.GetString(31116), invoice.sign == null ? "" : invoice.sign);
            parameters.Add(ResourceStrings.StringTable.GetString(31128), ToolUtil.FormatDateTimeEx(invoice.zfsj));
            parameters.Add(ResourceStrings.StringTable.GetString(23452), "");
            // The reference stays empty unless isRed is set and both blueFpdm and blueFphm are
            // non-empty. If either is missing, the slot gets an empty string.
            string text = "";
            if (invoice.isRed && !string.IsNullOrEmpty(invoice.blueFpdm) && !string.IsNullOrEmpty(invoice.blueFphm)) {
                // The reference is blueFpdm, then the string-table separator 8524, then blueFphm
                // left-padded with zeros to eight characters; "4521" becomes "00004521", and a
                // value already eight or more characters long is kept as it is.
                text = invoice.blueFpdm + ResourceStrings.StringTable.GetString(8524) + invoice.blueFphm.PadLeft(8, '0');
            }

            parameters.Add(ResourceStrings.StringTable.GetString(32888), text);
            // Null dzsyh, kpsxh and bmbbbh are each turned into an empty string, so these three
            // slots never carry null.
            parameters.Add(ResourceStrings.StringTable.GetString(32904), invoice.dzsyh == null ? "" : invoice.dzsyh);
            parameters.Add(ResourceStrings.StringTable.GetString(32918), invoice.kpsxh == null ? "" : invoice.kpsxh);
            parameters.Add(ResourceStrings.StringTable.GetString(31140), invoice.bmbbbh == null ? "" : invoice.bmbbbh);
            return parameters;
        }

        /// <summary>
        /// Builds the map for the general summary statement. It fills many of the same names as
        /// BuildInvoiceParams, but the party and bank slots take different invoice fields, and jqbh
        /// and hxm are treated differently.
        /// </summary>
        private Dictionary<string, object> BuildInvoiceSummaryParams(InvoiceInfo invoice)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(ResourceStrings.StringTable.GetString(23468), Alritec.Fwkp.BusinessObject.Invoice.FPLX2Str(invoice.fplx));
            parameters.Add(ResourceStrings.StringTable.GetString(24006), invoice.fpdm);
            parameters.Add(ResourceStrings.StringTable.GetString(23994), invoice.fphm);
            parameters.Add(ResourceStrings.StringTable.GetString(30702), invoice.kpjh);
            parameters.Add(ResourceStrings.StringTable.GetString(30930), invoice.xsdjbh);
            parameters.Add(ResourceStrings.StringTable.GetString(30946), invoice.jmbbh);
            // Unlike BuildInvoiceParams, which passes jqbh through unchanged, a null or empty jqbh
            // is stored here as a database null.
            if (invoice.jqbh == null || invoice.jqbh == "") {
                parameters.Add(ResourceStrings.StringTable.GetString(27910), null);
            } else {
                parameters.Add(ResourceStrings.StringTable.GetString(27910), invoice.jqbh);
            }

            parameters.Add(ResourceStrings.StringTable.GetString(23568), invoice.gfmc);
            parameters.Add(ResourceStrings.StringTable.GetString(23636), invoice.xfmc);
            parameters.Add(ResourceStrings.StringTable.GetString(23556), invoice.gfsh);
            parameters.Add(ResourceStrings.StringTable.GetString(23624), invoice.xfsh);
            // For an invoice whose fplx is InvoiceType2.JTFP, the four bank-account and address
            // slots are written as empty strings; for every other type they take gfyhzh, xfyhzh,
            // gfdzdh and xfdzdh.
            if (invoice.fplx == InvoiceType2.JTFP) {
                parameters.Add(ResourceStrings.StringTable.GetString(30878), "");
                parameters.Add(ResourceStrings.StringTable.GetString(30862), "");
                parameters.Add(ResourceStrings.StringTable.GetString(30734), "");
                parameters.Add(ResourceStrings.StringTable.GetString(30846), "");
            } else {
                parameters.Add(ResourceStrings.StringTable.GetString(30878), invoice.gfyhzh);
                parameters.Add(ResourceStrings.StringTable.GetString(30862), invoice.xfyhzh);
                parameters.Add(ResourceStrings.StringTable.GetString(30734), invoice.gfdzdh);
                parameters.Add(ResourceStrings.StringTable.GetString(30846), invoice.xfdzdh);
            }

            // hxm fills the name that BuildInvoiceParams always leaves blank.
            parameters.Add(ResourceStrings.StringTable.GetString(31180), invoice.hxm);
            parameters.Add(ResourceStrings.StringTable.GetString(30714), invoice.mw);
            parameters.Add(ResourceStrings.StringTable.GetString(23496), ToolUtil.FormatDateTimeEx(invoice.kprq));
            parameters.Add(ResourceStrings.StringTable.GetString(23532), invoice.je);
            // Same rule as in BuildInvoiceParams: empty, equal to the placeholder from string
            // 32324, or null all become a database null.
            if (invoice.sLv == "" || invoice.sLv == ResourceStrings.StringTable.GetString(32324) || invoice.sLv == null) {
                parameters.Add(ResourceStrings.StringTable.GetString(3860), null);
            } else {
                parameters.Add(ResourceStrings.StringTable.GetString(3860), invoice.sLv);
            }

            parameters.Add(ResourceStrings.StringTable.GetString(23544), invoice.se);
            parameters.Add(ResourceStrings.StringTable.GetString(31022), invoice.zyspmc);
            parameters.Add(ResourceStrings.StringTable.GetString(3870), invoice.zyspsm);
            parameters.Add(ResourceStrings.StringTable.GetString(23674), invoice.bz);
            parameters.Add(ResourceStrings.StringTable.GetString(23734), invoice.kpr);
            parameters.Add(ResourceStrings.StringTable.GetString(23714), invoice.skr);
            parameters.Add(ResourceStrings.StringTable.GetString(23724), invoice.fhr);
            parameters.Add(ResourceStrings.StringTable.GetString(30982), invoice.dybz);
            parameters.Add(ResourceStrings.StringTable.GetString(31264), invoice.Qdxx != null);
            parameters.Add(ResourceStrings.StringTable.GetString(23764), invoice.zfbz);
            parameters.Add(ResourceStrings.StringTable.GetString(30970), invoice.bsbz);
            parameters.Add(ResourceStrings.StringTable.GetString(30994), invoice.xfbz);
            parameters.Add(ResourceStrings.StringTable.GetString(27964), invoice.jym);
            parameters.Add(ResourceStrings.StringTable.GetString(30960), invoice.bsq);
            parameters.Add(ResourceStrings.StringTable.GetString(31070), invoice.ssyf);
            parameters.Add(ResourceStrings.StringTable.GetString(31006), invoice.redNum);
            // The constant pair from strings 32834 and 32846 is added here before yysbz, whereas
            // BuildInvoiceParams adds it later; the order of Add calls does not affect lookup by
            // name.
            parameters.Add(ResourceStrings.StringTable.GetString(32834), ResourceStrings.StringTable.GetString(32846));
            parameters.Add(ResourceStrings.StringTable.GetString(31056), invoice.yysbz);
            if (invoice.keyFlagNo == 0UL) {
                parameters.Add(ResourceStrings.StringTable.GetString(31082), "");
                parameters.Add(ResourceStrings.StringTable.GetString(31094), "");
            } else {
                parameters.Add(ResourceStrings.StringTable.GetString(31082), invoice.keyFlagNo.ToString());
                parameters.Add(ResourceStrings.StringTable.GetString(31094), invoice.invQryNo.ToString());
            }

            parameters.Add(ResourceStrings.StringTable.GetString(31104), invoice.bszt);
            parameters.Add(ResourceStrings.StringTable.GetString(31116), invoice.sign == null ? "" : invoice.sign);
            parameters.Add(ResourceStrings.StringTable.GetString(31128), ToolUtil.FormatDateTimeEx(invoice.zfsj));
            // The blue-invoice reference below is built exactly as in BuildInvoiceParams, so a
            // change to its format must be made in both places.
            parameters.Add(ResourceStrings.StringTable.GetString(23452), "");
            string text = "";
            if (invoice.isRed && !string.IsNullOrEmpty(invoice.blueFpdm) && !string.IsNullOrEmpty(invoice.blueFphm)) {
                text = invoice.blueFpdm + ResourceStrings.StringTable.GetString(8524) + invoice.blueFphm.PadLeft(8, '0');
            }

            parameters.Add(ResourceStrings.StringTable.GetString(32888), text);
            parameters.Add(ResourceStrings.StringTable.GetString(32904), invoice.dzsyh == null ? "" : invoice.dzsyh);
            parameters.Add(ResourceStrings.StringTable.GetString(32918), invoice.kpsxh == null ? "" : invoice.kpsxh);
            parameters.Add(ResourceStrings.StringTable.GetString(31140), invoice.bmbbbh == null ? "" : invoice.bmbbbh);
            return parameters;
        }

        /// <summary>
        /// For each item map in sps, builds one parameter map and appends the same sql text to sqls
        /// and the map to paramAll. The two lists therefore grow together, and entry i of sqls is
        /// run with entry i of paramAll. An empty sps adds nothing.
        /// </summary>
        private void AddItemParamSets(string sql, List<string> sqls, List<Dictionary<string, object>> paramAll, InvoiceInfo invoice, List<Dictionary<InvoiceItemField, string>> sps)
        {
            // The line number starts at 1 and goes up by one per item, so the third item in sps is
            // written with 3.
            int num = 1;
            foreach (Dictionary<InvoiceItemField, string> sp in sps) {
                // Every item map repeats the invoice's type, fpdm, fphm and xsdjbh, so each row
                // can be matched to its invoice.
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add(ResourceStrings.StringTable.GetString(23468), Alritec.Fwkp.BusinessObject.Invoice.FPLX2Str(invoice.fplx));
                dictionary.Add(ResourceStrings.StringTable.GetString(24006), invoice.fpdm);
                dictionary.Add(ResourceStrings.StringTable.GetString(23994), invoice.fphm);
                dictionary.Add(ResourceStrings.StringTable.GetString(32778), num);
                dictionary.Add(ResourceStrings.StringTable.GetString(30930), invoice.xsdjbh);
                // The Dictionary indexer throws KeyNotFoundException if an item map lacks a field
                // read here, so every InvoiceItemField used below must be present in each entry of
                // sps.
                dictionary.Add(ResourceStrings.StringTable.GetString(32720), sp[InvoiceItemField.SPMC]);
                dictionary.Add(ResourceStrings.StringTable.GetString(10646), sp[InvoiceItemField.SPZDYBM]);
                // XSYH goes under the same name that holds sLv at invoice level. An empty value,
                // or one equal to the string-table value 32324, becomes null; the null test runs
                // last, after both string comparisons.
                if (sp[InvoiceItemField.XSYH] == "" || sp[InvoiceItemField.XSYH] == ResourceStrings.StringTable.GetString(32324) ||  sp[InvoiceItemField.XSYH] == null) {
                    dictionary.Add(ResourceStrings.StringTable.GetString(3860), null);
                } else {
                    dictionary.Add(ResourceStrings.StringTable.GetString(3860), sp[InvoiceItemField.XSYH]);
                }

                // LSLBS follows the same rule: the placeholder or an empty string is stored as
                // null, and anything else is passed through unchanged.
                dictionary.Add(ResourceStrings.StringTable.GetString(17470), (sp[InvoiceItemField.LSLBS] == ResourceStrings.StringTable.GetString(32324) || sp[InvoiceItemField.LSLBS] == "") ? null : sp[InvoiceItemField.LSLBS]);
                dictionary.Add(ResourceStrings.StringTable.GetString(28654), sp[InvoiceItemField.FPHXZ]);
                dictionary.Add(ResourceStrings.StringTable.GetString(3870), sp[InvoiceItemField.GGXH]);
                // For JTFP invoices the DW and SL slots are blanked, matching the blanking of bank
                // and address data in BuildInvoiceSummaryParams.
                if (invoice.fplx == InvoiceType2.JTFP) {
                    dictionary.Add(ResourceStrings.StringTable.GetString(3882), "");
                    dictionary.Add(ResourceStrings.StringTable.GetString(3894), "");
                } else {
                    dictionary.Add(ResourceStrings.StringTable.GetString(3882), sp[InvoiceItemField.DW]);
                    dictionary.Add(ResourceStrings.StringTable.GetString(3894), sp[InvoiceItemField.SL]);
                }

                // DJ and JE are each turned to null when empty or equal to the placeholder, so
                // those columns get null rather than an empty string.
                if (sp[InvoiceItemField.DJ] == "" || sp[InvoiceItemField.DJ] == ResourceStrings.StringTable.GetString(32324)) {
                    dictionary.Add(ResourceStrings.StringTable.GetString(11156), null);
                } else {
                    dictionary.Add(ResourceStrings.StringTable.GetString(11156), sp[InvoiceItemField.DJ]);
                }

                if (sp[InvoiceItemField.JE] == "" || sp[InvoiceItemField.JE] == ResourceStrings.StringTable.GetString(32324)) {
                    dictionary.Add(ResourceStrings.StringTable.GetString(3906), null);
                } else {
                    dictionary.Add(ResourceStrings.StringTable.GetString(3906), sp[InvoiceItemField.JE]);
                }

                // Stored as a boolean that is true only when HSJBZ equals string-table entry 3416
                // exactly; Equals is case-sensitive here.
                dictionary.Add(ResourceStrings.StringTable.GetString(3914), sp[InvoiceItemField.HSJBZ].Equals(ResourceStrings.StringTable.GetString(3416)));
                // When SPMC equals string-table entry 32932, the SL0 slot is blank; for every
                // other name it takes SL0 from the item.
                if (sp[InvoiceItemField.SPMC] != ResourceStrings.StringTable.GetString(32932)) {
                    dictionary.Add(ResourceStrings.StringTable.GetString(32794), sp[InvoiceItemField.SL0]);
                } else {
                    dictionary.Add(ResourceStrings.StringTable.GetString(32794), "");
                }

                // This name is always added with a null value.
                dictionary.Add(ResourceStrings.StringTable.GetString(32938), null);
                dictionary.Add(ResourceStrings.StringTable.GetString(19024), sp[InvoiceItemField.YHZCS]);
                dictionary.Add(ResourceStrings.StringTable.GetString(28666), sp[InvoiceItemField.YHZCSMC]);
                dictionary.Add(ResourceStrings.StringTable.GetString(32806), sp[InvoiceItemField.YHZCSYHSM]);
                dictionary.Add(ResourceStrings.StringTable.GetString(32818), sp[InvoiceItemField.YHZCSCJ]);
                // The statement text is appended once per item, right before its map, which keeps
                // sqls and paramAll the same length.
                sqls.Add(sql);
                paramAll.Add(dictionary);
                num++;
            }
        }
	}
}
