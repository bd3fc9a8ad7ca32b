/*
 * Static checks decide whether a reply string from the invoicing device has the tag layout each
 * operation expects. Each returns false at the first missing or misplaced tag, and true only when
 * every required tag is found. Tags are found by their first occurrence in the text, and each must
 * start after the tag checked before it, so order matters as much as presence. The issuing and
 * buying checks repeat over repeated groups: they cut the text past each group and search the
 * remainder again. No method keeps state between calls; each works only on its argument.
 */
using System;

namespace misalia.Util
{
    /// <summary>
    /// Holds only static methods, so nothing here is created or shared between calls.
    /// </summary>
    class ClsNisecUtil
    {
        /// <summary>
        /// Checks an issue-invoice reply: a Result element, then a fixed run of header tags, then
        /// one or more repeated detail groups starting at &lt;param2&gt;. Returns true only when
        /// the header is in order and at least one full group follows it.
        /// </summary>
        public static Boolean CheckMakeInv(Object xmlIn)
        {
            int s_start = 0;
            int s_end = 0;
            int i_invoicetype_start = 0;
            int i_invoicetype_end = 0;
            int i_specialflag_start = 0;
            int i_specialflag_end = 0;
            int i_invoicekind_start = 0;
            int i_invoicekind_end = 0;
            int i_ticketno_start = 0;
            int i_ticketno_end = 0;
            int i_ticketnamelength_start = 0;
            int i_ticketnamelength_end = 0;

            int i_workid_start = 0;
            int i_workid_end = 0;
            int i_invoicepoint_start = 0;
            int i_invoicepoint_end = 0;
            int i_invoicepointlength_start = 0;
            int i_param1_start = 0;
            int i_param1_end = 0; ;
            int i_param1length_start = 0;
            int i_param2_start = 0;
            int i_param2_end = 0;
            int i_param2length_start = 0;
            int i_cut_start = 0;
            int i_cut_end = 0;
            int i_cutlength_start = 0;
            int i_operator_start = 0;
            int i_operator_end = 0;
            int i_operatorlength_start = 0;
            int i_checker_start = 0;
            int i_checker_end = 0;
            int i_checkerlength_start = 0;
            int i_payee_start = 0;
            int i_payee_end = 0;
            int i_payeelength_start = 0;
            int i_ticketname_start = 0;
            int i_ticketname_end = 0;

            String s_rest = "";
            Boolean b_first = true;

            // A null argument casts to a null string and returns false here. An argument that is
            // not a string makes the cast throw InvalidCastException instead of returning false.
            if (string.IsNullOrEmpty((String)xmlIn))
            {
                return false;

            }
            // Only the first <Result> counts; if the text holds several, every later order check
            // compares against the first one.
            s_start = ((String)xmlIn).IndexOf("<Result>");
            if (-1 == s_start)
            {
                return false;
            }
            s_end = ((String)xmlIn).IndexOf("</Result>");
            if (-1 == s_end || s_end <= s_start)
            {
                return false;
            }
            // Each field must start after the previous closing tag, so the header fields sit after
            // </Result>, not inside it. For "<Result>0</Result><invoicetype>" the Result tags
            // start at 0 and 9 and <invoicetype> at 18, which passes because 18 > 9.
            i_invoicetype_start = ((String)xmlIn).IndexOf("<invoicetype>");
            if (-1 == i_invoicetype_start || i_invoicetype_start <= s_end)
            {
                return false;
            }
            i_invoicetype_end = ((String)xmlIn).IndexOf("</invoicetype>");
            if (-1 == i_invoicetype_end || i_invoicetype_end <= i_invoicetype_start)
            {
                return false;
            }
            i_specialflag_start = ((String)xmlIn).IndexOf("<specialflag>");
            if (-1 == i_specialflag_start || i_specialflag_start <= i_invoicetype_end)
            {
                return false;
            }
            i_specialflag_end = ((String)xmlIn).IndexOf("</specialflag>");
            if (-1 == i_specialflag_end || i_specialflag_end <= i_specialflag_start)
            {
                return false;
            }
            i_invoicekind_start = ((String)xmlIn).IndexOf("<invoicekind>");
            if (-1 == i_invoicekind_start || i_invoicekind_start <= i_specialflag_end)
            {
                return false;
            }
            i_invoicekind_end = ((String)xmlIn).IndexOf("</invoicekind>");
            if (-1 == i_invoicekind_end || i_invoicekind_end <= i_invoicekind_start)
            {
                return false;
            }
            i_ticketno_start = ((String)xmlIn).IndexOf("<ticketno>");
            if (-1 == i_ticketno_start || i_ticketno_start <= i_invoicekind_end)
            {
                return false;
            }
            i_ticketno_end = ((String)xmlIn).IndexOf("</ticketno>");
            if (-1 == i_ticketno_end || i_ticketno_end <= i_ticketno_start)
            {
                return false;
            }
            i_ticketnamelength_start = ((String)xmlIn).IndexOf("<ticketnamelength>");
            if (-1 == i_ticketnamelength_start || i_ticketnamelength_start <= i_ticketno_end)
            {
                return false;
            }
            i_ticketnamelength_end = ((String)xmlIn).IndexOf("</ticketnamelength>");
            if (-1 == i_ticketnamelength_end || i_ticketnamelength_end <= i_ticketnamelength_start)
            {
                return false;
            }
            i_ticketname_start = ((String)xmlIn).IndexOf("<ticketname>");
            if (-1 == i_ticketname_start || i_ticketname_start <= i_ticketnamelength_end)
            {
                return false;
            }
            i_ticketname_end = ((String)xmlIn).IndexOf("</ticketname>");
            if (-1 == i_ticketname_end || i_ticketname_end <= i_ticketname_start)
            {
                return false;
            }
            i_workid_start = ((String)xmlIn).IndexOf("<workid>");
            if (-1 == i_workid_start || i_workid_start <= i_ticketname_end)
            {
                return false;
            }
            i_workid_end = ((String)xmlIn).IndexOf("</workid>");
            if (-1 == i_workid_end || i_workid_end <= i_workid_start)
            {
                return false;
            }
            i_invoicepoint_start = ((String)xmlIn).IndexOf("<invoicepoint>");
            if (-1 == i_invoicepoint_start || i_invoicepoint_start <= i_workid_end)
            {
                return false;
            }
            i_invoicepoint_end = ((String)xmlIn).IndexOf("</invoicepoint>");
            if (-1 == i_invoicepoint_end || i_invoicepoint_end <= i_invoicepoint_start)
            {
                return false;
            }
            // Only the opening <invoicepointlength> tag is looked for, as with the other length
            // tags below, and the next check measures from where it starts.
            i_invoicepointlength_start = ((String)xmlIn).IndexOf("<invoicepointlength>");
            if (-1 == i_invoicepointlength_start || i_invoicepointlength_start <= i_invoicepoint_end)
            {
                return false;
            }
            i_param1_start = ((String)xmlIn).IndexOf("<param1>");
            if (-1 == i_param1_start || i_param1_start <= i_invoicepointlength_start)
            {
                return false;
            }
            i_param1_end = ((String)xmlIn).IndexOf("</param1>");
            if (-1 == i_param1_end || i_param1_end <= i_param1_start)
            {
                return false;
            }
            i_param1length_start = ((String)xmlIn).IndexOf("<param1length>");
            if (-1 == i_param1length_start || i_param1length_start <= i_param1_end)
            {
                return false;
            }

            // From here the text is searched as s_rest, which is cut shorter after each detail
            // group. Positions inside the loop are therefore relative to the current remainder,
            // not to the whole reply.
            s_rest = (String)xmlIn;
            while (true)
            {
                i_param2_start = s_rest.IndexOf("<param2>");
                if (-1 == i_param2_start)
                {
                    // Finding no further <param2> ends the loop: true if at least one group was
                    // checked, false if the reply had none at all.
                    return !b_first;
                }
                // Only the first group is tied to the header position, because later passes search
                // a cut string whose positions no longer line up with i_param1length_start.
                if (b_first && i_param2_start <= i_param1length_start)
                {
                    return false;
                }
                // Within a group each closing tag must still come after its own opening tag in the
                // current remainder.
                i_param2_end = s_rest.IndexOf("</param2>");
                if (-1 == i_param2_end || i_param2_end <= i_param2_start)
                {
                    return false;
                }
                i_param2length_start = s_rest.IndexOf("<param2length>");
                if (-1 == i_param2length_start || i_param2length_start <= i_param2_end)
                {
                    return false;
                }
                // The group's tags must run in this order: param2, param2length, cut, cutlength,
                // operator, operatorlength, checker, checkerlength, payee, each starting after the
                // one before it.
                i_cut_start = s_rest.IndexOf("<cut>");
                if (-1 == i_cut_start || i_cut_start <= i_param2length_start)
                {
                    return false;
                }
                i_cut_end = s_rest.IndexOf("</cut>");
                if (-1 == i_cut_end || i_cut_end <= i_cut_start)
                {
                    return false;
                }
                i_cutlength_start = s_rest.IndexOf("<cutlength>");
                if (-1 == i_cutlength_start || i_cutlength_start <= i_cut_end)
                {
                    return false;
                }
                i_operator_start = s_rest.IndexOf("<operator>");
                if (-1 == i_operator_start || i_operator_start <= i_cutlength_start)
                {
                    return false;
                }
                i_operator_end = s_rest.IndexOf("</operator>");
                if (-1 == i_operator_end || i_operator_end <= i_operator_start)
                {
                    return false;
                }
                i_operatorlength_start = s_rest.IndexOf("<operatorlength>");
                if (-1 == i_operatorlength_start || i_operatorlength_start <= i_operator_end)
                {
                    return false;
                }
                i_checker_start = s_rest.IndexOf("<checker>");
                if (-1 == i_checker_start || i_checker_start <= i_operatorlength_start)
                {
                    return false;
                }
                i_checker_end = s_rest.IndexOf("</checker>");
                if (-1 == i_checker_end || i_checker_end <= i_checker_start)
                {
                    return false;
                }
                i_checkerlength_start = s_rest.IndexOf("<checkerlength>");
                if (-1 == i_checkerlength_start || i_checkerlength_start <= i_checker_end)
                {
                    return false;
                }
                i_payee_start = s_rest.IndexOf("<payee>");
                if (-1 == i_payee_start || i_payee_start <= i_checkerlength_start)
                {
                    return false;
                }
                i_payee_end = s_rest.IndexOf("</payee>");
                if (-1 == i_payee_end || i_payee_end <= i_payee_start)
                {
                    return false;
                }
                // The next pass starts 19 characters on from where <payeelength> begins.
                // Everything before that point is dropped, so IndexOf then finds the following
                // group's tags first.
                i_payeelength_start = s_rest.IndexOf("<payeelength>");
                if (-1 == i_payeelength_start)
                {
                    return false;
                }
                i_payeelength_start += 19;
                s_rest = s_rest.Substring(i_payeelength_start, s_rest.Length - i_payeelength_start);
                // After the first pass, the loop ends with success as soon as no further <param2>
                // is found.
                b_first = false;
            }
        }
        /// <summary>
        /// Checks a buy-invoice reply made of one or more groups, each a Result element followed by
        /// a &lt;taxdiscno&gt; element. Returns true once at least one group has passed and no
        /// further &lt;Result&gt; remains.
        /// </summary>
        public static Boolean CheckBuyInvoice(Object xmlIn)
        {
            int s_start = 0;
            int s_end = 0;
            int i_taxstart = 0;
            int i_taxend = 0;
            int i_invoicestart = 0;
            String s_rest = "";
            Boolean b_first = true;
            if (string.IsNullOrEmpty((String)xmlIn))
            {
                return false;

            }
            s_rest = (String)xmlIn;
            while (true)
            {
                // Each pass searches only the remainder left by the previous cut, so a failure in
                // any later group makes the whole reply fail.
                s_start = s_rest.IndexOf("<Result>");
                if (-1 == s_start)
                {
                    return !b_first;
                }
                s_end = s_rest.IndexOf("</Result>");
                if (-1 == s_end || s_end <= s_start)
                {
                    return false;
                }
                // The taxdiscno element must start after </Result> in the same remainder, so each
                // group carries its own Result before its tax disc number.
                i_taxstart = s_rest.IndexOf("<taxdiscno>");
                if (-1 == i_taxstart || i_taxstart <= s_end)
                {
                    return false;
                }
                i_taxend = s_rest.IndexOf("</taxdiscno>");
                if (-1 == i_taxend || i_taxend <= i_taxstart)
                {
                    return false;
                }
                // The remainder for the next pass begins 6 characters on from where <invoicelimit>
                // starts; the position of <invoicelimit> serves only to place the cut.
                i_invoicestart = s_rest.IndexOf("<invoicelimit>") + 6;
                s_rest = s_rest.Substring(i_invoicestart, s_rest.Length - i_invoicestart);
                b_first = false;
            }
        }
        /// <summary>
        /// Checks an upload reply in one pass: Result, then taxdiscno, then invoice, then the
        /// opening &lt;invoicelength&gt; tag, each starting after the previous closing tag.
        /// </summary>
        public static Boolean CheckUploadInvoice(Object xmlIn)
        {
            int s_start = 0;
            int s_end = 0;
            int i_taxnostart = 0;
            int i_taxnoend = 0;
            int i_invoicestart = 0;
            int i_invoiceend = 0;
            int i_invoicelength_start = 0;
            if (string.IsNullOrEmpty((String)xmlIn)) {
                return false;
            }
            s_start = ((String)xmlIn).IndexOf("<Result>");
            if (-1 == s_start) {
                return false;
            }
            s_end = ((String)xmlIn).IndexOf("</Result>");
            if (-1 == s_end || s_end <= s_start) {
                return false;
            }
            i_taxnostart = ((String)xmlIn).IndexOf("<taxdiscno>");
            if (-1 == i_taxnostart || i_taxnostart <= s_end) {
                return false;
            }
            i_taxnoend = ((String)xmlIn).IndexOf("</taxdiscno>");
            if (-1 == i_taxnoend || i_taxnoend <= i_taxnostart) {
                return false;
            }
            // Because the search is for first occurrences, a reply holding several invoice
            // elements is judged only by the first one.
            i_invoicestart = ((String)xmlIn).IndexOf("<invoice>");
            if (-1 == i_invoicestart || i_invoicestart <= i_taxnoend) {
                return false;
            }
            i_invoiceend = ((String)xmlIn).IndexOf("</invoice>");
            if (-1 == i_invoiceend || i_invoiceend <= i_invoicestart) {
                return false;
            }
            // Only the opening <invoicelength> tag is required; the reply passes once it starts
            // after </invoice>.
            i_invoicelength_start = ((String)xmlIn).IndexOf("<invoicelength>");
            if (-1 == i_invoicelength_start || i_invoicelength_start <= i_invoiceend) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks an upload-result reply: a Result element, then taxdiscno, then a lowercase result
        /// element, in that order.
        /// </summary>
        public static Boolean CheckGetUploadResult(Object xmlIn)
        {
            int s_start = 0;
            int s_end = 0;
            int i_taxnostart = 0;
            int i_taxnoend = 0;
            int i_resultstart = 0;
            int i_resultend = 0;
            if (string.IsNullOrEmpty((String)xmlIn)) {
                return false;
            }
            s_start = ((String)xmlIn).IndexOf("<Result>");
            if (-1 == s_start) {
                return false;
            }
            s_end = ((String)xmlIn).IndexOf("</Result>");
            if (-1 == s_end || s_end <= s_start) {
                return false;
            }
            i_taxnostart = ((String)xmlIn).IndexOf("<taxdiscno>");
            if (-1 == i_taxnostart || i_taxnostart <= s_end) {
                return false;
            }
            i_taxnoend = ((String)xmlIn).IndexOf("</taxdiscno>");
            if (-1 == i_taxnoend || i_taxnoend <= i_taxnostart) {
                return false;
            }
            // The case-sensitive search for <result> does not match <Result>, so this finds a
            // separate lowercase element, which must start after </taxdiscno>.
            i_resultstart = ((String)xmlIn).IndexOf("<result>");
            if (-1 == i_resultstart || i_resultstart <= i_taxnoend) {
                return false;
            }
            i_resultend = ((String)xmlIn).IndexOf("</result>");
            if (-1 == i_resultend || i_resultend <= i_resultstart) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks a report reply: a Result element, then taxdiscno, then an invoicedata element, in
        /// that order.
        /// </summary>
        public static Boolean CheckReportData(Object xmlIn)
        {
            int s_start = 0;
            int s_end = 0;
            int i_taxnostart = 0;
            int i_taxnoend = 0;
            int i_invoicedatastart = 0;
            int i_invoicedataend = 0;
            if (string.IsNullOrEmpty((String)xmlIn)) {
                return false;
            }
            s_start = ((String)xmlIn).IndexOf("<Result>");
            if (-1 == s_start) {
                return false;
            }
            s_end = ((String)xmlIn).IndexOf("</Result>");
            if (-1 == s_end || s_end <= s_start) {
                return false;
            }
            i_taxnostart = ((String)xmlIn).IndexOf("<taxdiscno>");
            if (-1 == i_taxnostart || i_taxnostart <= s_end) {
                return false;
            }
            i_taxnoend = ((String)xmlIn).IndexOf("</taxdiscno>");
            if (-1 == i_taxnoend || i_taxnoend <= i_taxnostart) {
                return false;
            }
            // For "<Result>0</Result><taxdiscno>1</taxdiscno><invoicedata>" the tags start at 0,
            // 9, 18, 30 and 42, each after the one before. This check passes because 42 > 30, and
            // the reply passes as long as </invoicedata> follows.
            i_invoicedatastart = ((String)xmlIn).IndexOf("<invoicedata>");
            if (-1 == i_invoicedatastart || i_invoicedatastart <= i_taxnoend) {
                return false;
            }
            i_invoicedataend = ((String)xmlIn).IndexOf("</invoicedata>");
            if (-1 == i_invoicedataend || i_invoicedataend <= i_invoicedatastart) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks a write-back reply with the same tag sequence as CheckGetUploadResult: Result,
        /// then taxdiscno, then lowercase result.
        /// </summary>
        public static Boolean CheckWriteBack(Object xmlIn)
        {
            int s_start = 0;
            int s_end = 0;
            int i_taxnostart = 0;
            int i_taxnoend = 0;
            int i_resultstart = 0;
            int i_resultend = 0;
            if (string.IsNullOrEmpty((String)xmlIn)) {
                return false;
            }
            s_start = ((String)xmlIn).IndexOf("<Result>");
            if (-1 == s_start) {
                return false;
            }
            s_end = ((String)xmlIn).IndexOf("</Result>");
            if (-1 == s_end || s_end <= s_start) {
                return false;
            }
            i_taxnostart = ((String)xmlIn).IndexOf("<taxdiscno>");
            if (-1 == i_taxnostart || i_taxnostart <= s_end) {
                return false;
            }
            i_taxnoend = ((String)xmlIn).IndexOf("</taxdiscno>");
            if (-1 == i_taxnoend || i_taxnoend <= i_taxnostart) {
                return false;
            }
            i_resultstart = ((String)xmlIn).IndexOf("<result>");
            if (-1 == i_resultstart || i_resultstart <= i_taxnoend) {
                return false;
            }
            // Passing this last order check is enough: the text between and after the tags is
            // never examined.
            i_resultend = ((String)xmlIn).IndexOf("</result>");
            if (-1 == i_resultend || i_resultend <= i_resultstart) {
                return false;
            }
            return true;
        }
    }
}
