/*
 * Checks the tax card's status through CheckCardStatus, turns the status into a pair of resource
 * entries for BuildTaxDocument, and builds small XML result documents in three fixed layouts.
 * MakeInvoice and MakeInvoiceRetry both write the shared resultCode field and return it, so the
 * last status stays visible to other members of this partial class. On status 0 they also compare
 * taxpayerId with what GetTaxCode reads from taxCard, and set -3 when the two differ. The three
 * CreateXmlDocument methods build the same tree and differ only in the root attribute values and
 * the inner node's name.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml;

namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        /// <summary>
        ///     开具发票前检查金税卡状态
        /// </summary>
        /// <param name="xmlDocument">返回结果</param>
        /// <returns>返回Code</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int MakeInvoice(out XmlDocument xmlDocument)
        {
            // An out parameter must be assigned on every path, so it is set before the try; each
            // branch and the catch below replace it.
            xmlDocument = new XmlDocument();
            try
            {
                // resultCode is a field, not a local: this write is the value returned at the end
                // and stays visible to other members after the call.
                resultCode = CheckCardStatus();
                if (resultCode == 0)
                {
                    // Short-circuit evaluation means a null or empty taxpayerId fails without
                    // calling GetTaxCode, so it yields -3 exactly like a mismatch; StringEquals
                    // decides how the two values are compared.
                    if (!string.IsNullOrEmpty(taxpayerId) && StringEquals(taxpayerId, GetTaxCode(taxCard)))
                    {
                        xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2386), ResourceStrings.TextEntries.Ushn1vyok(2398));
                    }
                    else
                    {
                        // -3 is set only here, never by CheckCardStatus, and reuses the code entry
                        // of status 3 together with the message entry of status 4.
                        resultCode = -3;
                        xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2362), ResourceStrings.TextEntries.Ushn1vyok(2374));
                    }
                }
                else if (resultCode == 3)
                {
                    // Statuses 3, 4, 5, 8, 7 and 99 each map to a fixed pair of entries and are
                    // returned unchanged; since each test is an exact match, the order of the
                    // branches has no effect.
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2362), ResourceStrings.TextEntries.Ushn1vyok(2406));
                }
                else if (resultCode == 4)
                {
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2548), ResourceStrings.TextEntries.Ushn1vyok(2374));
                }
                else if (resultCode == 5)
                {
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2308), ResourceStrings.TextEntries.Ushn1vyok(2424));
                }
                else if (resultCode == 8)
                {
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2590), ResourceStrings.TextEntries.Ushn1vyok(2602));
                }
                else if (resultCode == 7)
                {
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2560), ResourceStrings.TextEntries.Ushn1vyok(2572));
                }
                else if (resultCode == 99)
                {
                    // Status 99 and the fallback branch share message entry 2496, but only the
                    // fallback appends the number.
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2484), ResourceStrings.TextEntries.Ushn1vyok(2496));
                }
                else
                {
                    // Any status not matched above lands here, with its number appended to the
                    // message: for example, status 12 produces entry 2496 followed by "12".
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2508), ResourceStrings.TextEntries.Ushn1vyok(2496) + resultCode.ToString());
                }
            }
            catch (Exception ex)
            {
                // An exception sets resultCode to -1, so a failing step never returns the value
                // left from the previous call; the document carries ex.Message.
                resultCode = -1;
                xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2520), ResourceStrings.TextEntries.Ushn1vyok(2532) + ex.Message);
                // Only the failure path logs, and its prefix entry differs from the one in
                // MakeInvoiceRetry, so log lines show which method failed.
                logger.Error(ResourceStrings.TextEntries.Ushn1vyok(2660) + ex.Message);
            }
            // Also reached after the catch, so the caller always gets a code, never an exception.
            return resultCode;
        }

        /// <summary>
        ///     开具发票前检查金税卡状态
        /// </summary>
        /// <param name="xmlDocument">返回结果</param>
        /// <returns>返回Code</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int MakeInvoiceRetry(out XmlDocument xmlDocument)
        {
            // Same flow and status mapping as MakeInvoice, sharing the resultCode field; only the
            // log prefix in the catch differs, so a change to the mapping must be made in both
            // methods.
            xmlDocument = new XmlDocument();
            try
            {
                resultCode = CheckCardStatus();
                if (resultCode == 0)
                {
                    if (!string.IsNullOrEmpty(taxpayerId) && StringEquals(taxpayerId, GetTaxCode(taxCard)))
                    {
                        xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2386), ResourceStrings.TextEntries.Ushn1vyok(2398));
                    }
                    else
                    {
                        resultCode = -3;
                        xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2362), ResourceStrings.TextEntries.Ushn1vyok(2374));
                    }
                }
                else if (resultCode == 3)
                {
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2362), ResourceStrings.TextEntries.Ushn1vyok(2406));
                }
                else if (resultCode == 4)
                {
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2548), ResourceStrings.TextEntries.Ushn1vyok(2374));
                }
                else if (resultCode == 5)
                {
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2308), ResourceStrings.TextEntries.Ushn1vyok(2424));
                }
                else if (resultCode == 8)
                {
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2590), ResourceStrings.TextEntries.Ushn1vyok(2602));
                }
                else if (resultCode == 7)
                {
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2560), ResourceStrings.TextEntries.Ushn1vyok(2572));
                }
                else if (resultCode == 99)
                {
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2484), ResourceStrings.TextEntries.Ushn1vyok(2496));
                }
                else
                {
                    xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2508), ResourceStrings.TextEntries.Ushn1vyok(2496) + resultCode.ToString());
                }
            }
            catch (Exception ex)
            {
                resultCode = -1;
                xmlDocument = BuildTaxDocument(ResourceStrings.TextEntries.Ushn1vyok(2520), ResourceStrings.TextEntries.Ushn1vyok(2532) + ex.Message);
                // Uses entry 2710 as its prefix, where MakeInvoice uses 2660.
                logger.Error(ResourceStrings.TextEntries.Ushn1vyok(2710) + ex.Message);
            }
            return resultCode;
        }

        /// <summary>
        ///     创建Xml文档
        /// </summary>
        /// <param name="code">code</param>
        /// <param name="msg">描述</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private XmlDocument CreateXmlDocument(string code, string msg)
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            // Passing null for standalone leaves the standalone attribute out of the declaration.
            xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // The declaration must be the document's first node, so it is appended before the
            // root; XmlDocument rejects a declaration placed after an element.
            doc.AppendChild(xmldecl);
            XmlElement resultXmlElement = doc.CreateElement("Result");
            resultXmlElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(2806));
            resultXmlElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(2836));

            XmlElement resultNode = doc.CreateElement("Return");
            // The inner node gets an attribute whose value repeats its own element name.
            resultNode.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), "Return");
            resultXmlElement.AppendChild(resultNode);
            XmlElement resultCodeNode = doc.CreateElement("Code");
            resultNode.AppendChild(resultCodeNode);
            // Setting InnerText stores code as a text node, so characters such as < or & are
            // escaped on output instead of being read as markup.
            resultCodeNode.InnerText = code;
            XmlElement resultMessageNode = doc.CreateElement("Message");
            resultNode.AppendChild(resultMessageNode);
            // msg gets the same escaping, which keeps an exception message passed in from breaking
            // the document.
            resultMessageNode.InnerText = msg;

            // The root is attached only after its whole subtree is built; a document allows one
            // root element, so this append can run once per doc.
            doc.AppendChild(resultXmlElement);
            return doc;
        }

        /// <summary>
        ///     创建Xml文档
        /// </summary>
        /// <param name="code">code</param>
        /// <param name="msg">描述</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private XmlDocument CreateXmlDocumentAlt(string code, string msg)
        {
            // Builds the same tree as CreateXmlDocument; only the two root attribute values and
            // the inner node's name differ, the name coming from a resource entry instead of the
            // literal Return.
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(xmldecl);
            XmlElement resultXmlElement = doc.CreateElement("Result");
            resultXmlElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(2952));
            resultXmlElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(2964));

            // Read once and used both as the element name and as its own attribute value, so the
            // two always match.
            string nodeName = ResourceStrings.TextEntries.Ushn1vyok(2976);
            XmlElement resultNode = doc.CreateElement(nodeName);
            resultNode.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), nodeName);
            resultXmlElement.AppendChild(resultNode);
            XmlElement resultCodeNode = doc.CreateElement("Code");
            resultNode.AppendChild(resultCodeNode);
            resultCodeNode.InnerText = code;
            XmlElement resultMessageNode = doc.CreateElement("Message");
            resultNode.AppendChild(resultMessageNode);
            resultMessageNode.InnerText = msg;

            doc.AppendChild(resultXmlElement);
            return doc;
        }

        /// <summary>
        ///     创建Xml文档
        /// </summary>
        /// <param name="code">code</param>
        /// <param name="msg">描述</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private XmlDocument CreateXmlDocumentChecked(string code, string msg)
        {
            // Builds the same tree again, with its own root attribute values and inner node name.
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(xmldecl);
            XmlElement resultXmlElement = doc.CreateElement("Result");
            resultXmlElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(3020));
            resultXmlElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(3036));

            // As in CreateXmlDocumentAlt, one read feeds both the element name and its attribute,
            // so the two cannot drift apart.
            string nodeName = ResourceStrings.TextEntries.Ushn1vyok(3052);
            XmlElement resultNode = doc.CreateElement(nodeName);
            resultNode.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), nodeName);
            resultXmlElement.AppendChild(resultNode);
            XmlElement resultCodeNode = doc.CreateElement("Code");
            resultNode.AppendChild(resultCodeNode);
            resultCodeNode.InnerText = code;
            XmlElement resultMessageNode = doc.CreateElement("Message");
            resultNode.AppendChild(resultMessageNode);
            resultMessageNode.InnerText = msg;

            doc.AppendChild(resultXmlElement);
            return doc;
        }
    }
}
