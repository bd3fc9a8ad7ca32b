/*
 * Runs one automatic remote reporting pass over four invoice categories and returns the outcome as
 * a dictionary inside a one-element object array. A RemoteReport is flagged as automatic and
 * checked, then each category it reports as present is processed. Each category whose report flag
 * is then set has its last reporting date stored through PropertyUtil, and all stored dates are
 * saved together. If all four flags are set, the result is an information message. Otherwise it is
 * a warning with either a connection failure and the card's return code, or a text of dates,
 * details and hints built per category.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alritec.Framework.MainForm.UpDown;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Framework.Plugin.Core;
using Alritec.FTaxBase;
using StatusCodes;
using StringTable;


namespace Alritec.Fwkp.Yccb
{
    public class YCCBService : AbstractService
    {
        /// <summary>
        /// 实现具体的服务方法
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected override object[] doService(object[] param)
        {
            // Both keys exist from the start with empty strings, so callers can always read them;
            // if CheckStatus returns false and nothing throws, both stay empty.
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add(YCCBConst.MSGTYPE,"");
            result.Add(YCCBConst.MESSAGE, "");

            TaxCard taxCard= TaxCardFactory.CreateTaxCard();

            string taxClock = taxCard.TaxClock.ToString(YCCBConst.TAXCLOCK);
            RemoteReport rr;
            try
            {
                rr = new RemoteReport();
                // The flag is set before CheckStatus and all ProcessMsg calls, so each of them
                // runs on an instance already marked as automatic.
                rr.bByAuto = true;
                // When the check fails, no category is processed, no date is stored and the result
                // keeps its empty values.
                if (rr.CheckStatus())
                {
                    // All four categories follow one pattern: the IS flag decides whether
                    // ProcessMsg runs with that category's mode and text. The matching ISCB flag
                    // is read after ProcessMsg returns, and the last reporting date is written in
                    // TAXCLOCK format only if it is true.
                    if (rr.ISZP)
                    {
                        rr.ProcessMsg(StatusValues.ModeDefault, TextTable.LookupTextOne);
                        if (rr.ISCBZP)
                        {
                            PropertyUtil.SetValue(AttributeName.ZPCSDateName, rr.dtZPLastCSDate.ToString(YCCBConst.TAXCLOCK));
                        }
                    }
                    if (rr.ISHY)
                    {
                        rr.ProcessMsg(StatusValues.ModeEleven, TextTable.LookupTextTwo);
                        if (rr.ISCBHy)
                        {
                            PropertyUtil.SetValue(AttributeName.HYCSDateName, rr.dtHYLastCSDate.ToString(YCCBConst.TAXCLOCK));
                        }
                    }
                    if (rr.ISJDC)
                    {
                        rr.ProcessMsg(StatusValues.ModeTwelve, TextTable.LookupTextThree);
                        if (rr.ISCBJDC)
                        {
                            PropertyUtil.SetValue(AttributeName.JDCCSDateName, rr.dtJDCLastCSDate.ToString(YCCBConst.TAXCLOCK));
                        }
                    }
                    if (rr.ISJSP)
                    {
                        rr.ProcessMsg(StatusValues.ModeForty, TextTable.LookupTextFour);
                        if (rr.ISCBJSFP)
                        {
                            PropertyUtil.SetValue(AttributeName.JSPCSDateName, rr.dtJSPLastCSDate.ToString(YCCBConst.TAXCLOCK));
                        }
                    }

                    // One Save persists every date set above; if an earlier ProcessMsg throws,
                    // control jumps to the catch and none of this run's dates are saved.
                    PropertyUtil.Save();

                    // Success requires all four ISCB flags together, even for categories skipped
                    // above, so their values as RemoteReport leaves them decide the outcome.
                    if (rr.ISCBZP && rr.ISCBHy && rr.ISCBJDC && rr.ISCBJSFP)
                    {
                        result[YCCBConst.MSGTYPE] = YCCBConst.INFORMATION;
                        result[YCCBConst.MESSAGE] = YCCBConst.DIAGNOSIS_SUCCESS;
                    }
                    else
                    {
                        result[YCCBConst.MSGTYPE] = YCCBConst.WARING;
                        // Return codes 250 and 777 give a connection-failure text with the code
                        // appended, such as CONNECT_WBFWQ_FAIL followed by 777. No per-category
                        // detail is built in that case.
                        if (taxCard.RetCode == 250 || taxCard.RetCode == 777)
                            result[YCCBConst.MESSAGE] = YCCBConst.CONNECT_WBFWQ_FAIL + taxCard.RetCode;
                        else
                        {
                            // Each block below appends a space, a date in DT_FORMAT, a hint text,
                            // the RemoteReport detail message and BUCHANG after the XGFPLXCSRQ
                            // heading.
                            StringBuilder sb = new StringBuilder(YCCBConst.XGFPLXCSRQ);

                            // This block depends on the card's QYLX flags, not on rr.ISZP, so it
                            // is written whenever the card supports these kinds.
                            if (taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP)
                            {
                                if (!rr.ISCBZP)
                                {
                                    // The hint depends on ISPTFPDZ and InvEleKindCode. ISPTFPDZ
                                    // with code 61 takes the first text, while no ISPTFPDZ, or
                                    // ISPTFPDZ with code 51, takes the second. With ISPTFPDZ and
                                    // any other code, no date is written but the detail and
                                    // BUCHANG are still appended.
                                    if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP)&&(taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode==61))
                                    {
                                        sb.Append(YCCBConst.SPACE).Append(rr.dtZPLastCSDate.ToString(YCCBConst.DT_FORMAT)).Append(YCCBConst.FPXZPTJDATE);
                                    }
                                    else if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP)&&(!taxCard.QYLX.ISPTFPDZ || (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 51)))
                                    {
                                        sb.Append(YCCBConst.SPACE).Append(rr.dtZPLastCSDate.ToString(YCCBConst.DT_FORMAT)).Append(YCCBConst.FPSPCSJDATE);
                                    }
                                    sb.Append(rr.CBZPMESS);
                                    sb.Append(YCCBConst.BUCHANG);
                                }
                                else
                                {
                                    // The choice works as in the failure branch, but uses the hint
                                    // texts for a successful report.
                                    if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP)&&(taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode==61))
                                    {
                                        sb.Append(YCCBConst.SPACE).Append(rr.dtZPLastCSDate.ToString(YCCBConst.DT_FORMAT)).Append(YCCBConst.FPXZPTSTDATE);
                                    }
                                    else if ((taxCard.QYLX.ISPTFP || taxCard.QYLX.ISZYFP)&&(!taxCard.QYLX.ISPTFPDZ || (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 51)))
                                    {
                                        sb.Append(YCCBConst.SPACE).Append(rr.dtZPLastCSDate.ToString(YCCBConst.DT_FORMAT)).Append(YCCBConst.FPSPSTDATE);
                                    }
                                    sb.Append(rr.CBZPMESS);
                                    sb.Append(YCCBConst.BUCHANG);
                                }
                            }

                            if (taxCard.QYLX.ISHY)
                            {
                                // A card with ISHY always gets the freight date: with the literal
                                // 补录! suffix when ISCBHy is false, or with JXSTDATE when it is
                                // true.
                                if (!rr.ISCBHy)
                                {
                                    sb.Append(YCCBConst.SPACE).Append(rr.dtHYLastCSDate.ToString(YCCBConst.DT_FORMAT)).Append("补录!");
                                    sb.Append(rr.CBHYMESS);
                                    sb.Append(YCCBConst.BUCHANG);
                                }
                                else if(taxCard.QYLX.ISHY)
                                {
                                    sb.Append(YCCBConst.SPACE).Append(rr.dtHYLastCSDate.ToString(YCCBConst.DT_FORMAT)).Append(YCCBConst.JXSTDATE);
                                    sb.Append(rr.CBHYMESS);
                                    sb.Append(YCCBConst.BUCHANG);
                                }
                            }
                            // The ISJDC and ISPTFPDZ cases share one set of values here: ISCBJDC,
                            // dtJDCLastCSDate and CBJDCMESS.
                            if (taxCard.QYLX.ISJDC || taxCard.QYLX.ISPTFPDZ)
                            {
                                if (taxCard.QYLX.ISJDC)
                                {
                                    // Searching the text built so far for JDCFPLXSC stops the date
                                    // phrase from being added twice; if the text already contains
                                    // it, only the EXISTS text is appended.
                                    if (!sb.ToString().Contains(YCCBConst.JDCFPLXSC))
                                    {
                                        sb.Append(YCCBConst.SPACE).Append(rr.dtJDCLastCSDate.ToString(YCCBConst.DT_FORMAT)).Append(YCCBConst.XGFPLXSCRQ);
                                    }
                                    else
                                    {
                                        sb.Append(YCCBConst.JDCFPLXSC_EXISTS);
                                    }
                                }
                                // With ISPTFPDZ and a code other than 51, this block adds no date
                                // and only the outcome text below.
                                if (taxCard.QYLX.ISPTFPDZ && taxCard.InvEleKindCode == 51)
                                {
                                    if (!sb.ToString().Contains(YCCBConst.JDCFPLXSC))
                                    {
                                        sb.Append(YCCBConst.SPACE).Append(rr.dtJDCLastCSDate.ToString(YCCBConst.DT_FORMAT)).Append(YCCBConst.XGFPLXPTDKDATE);
                                    }
                                    else
                                    {
                                        sb.Append(YCCBConst.PTDKFPLXSC_EXISTS);
                                    }
                                }
                                // The outcome text, UNZERO_FPLXLOST or UNZERO_INV_FORMAT, depends
                                // only on ISCBJDC, whichever date lines were added above.
                                if (!rr.ISCBJDC)
                                {
                                    sb.Append(YCCBConst.UNZERO_FPLXLOST);
                                    sb.Append(rr.CBJDCMESS);
                                    sb.Append(YCCBConst.BUCHANG);
                                }
                                else
                                {
                                    sb.Append(YCCBConst.UNZERO_INV_FORMAT);
                                    sb.Append(rr.CBJDCMESS);
                                    sb.Append(YCCBConst.BUCHANG);
                                }
                            }
                            // ISPTFPJSP holds throughout this block, so failure adds FPJSCJDATE
                            // and success adds FPJSSTDATE, each followed by the detail and
                            // BUCHANG.
                            if (taxCard.QYLX.ISPTFPJSP)
                            {
                                if (!rr.ISCBJSFP)
                                {
                                    if (taxCard.QYLX.ISPTFPJSP)
                                    {
                                        sb.Append(YCCBConst.SPACE).Append(rr.dtJSPLastCSDate.ToString(YCCBConst.DT_FORMAT)).Append(YCCBConst.FPJSCJDATE);
                                        sb.Append(rr.CBJSPMESS);
                                        sb.Append(YCCBConst.BUCHANG);
                                    }
                                }
                                else if (taxCard.QYLX.ISPTFPJSP)
                                {
                                    sb.Append(YCCBConst.SPACE).Append(rr.dtJSPLastCSDate.ToString(YCCBConst.DT_FORMAT)).Append(YCCBConst.FPJSSTDATE);
                                    sb.Append(rr.CBJSPMESS);
                                    sb.Append(YCCBConst.BUCHANG);
                                }
                            }

                            // This is reached only on the warning path without a connection
                            // failure; the built text replaces the empty message.
                            result[YCCBConst.MESSAGE] = sb.ToString();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Exceptions from RemoteReport, PropertyUtil or the card checks inside the try
                // become a warning carrying the exception text. Card creation and clock formatting
                // run before the try, so exceptions there are not caught here.
                result[YCCBConst.MSGTYPE] = YCCBConst.WARING;
                result[YCCBConst.MESSAGE] = err.Message;
            }
            // The caller gets the dictionary as the only element of the array, keyed by
            // YCCBConst.MSGTYPE and YCCBConst.MESSAGE.
            return new object[] { result };
        }
    }
}
