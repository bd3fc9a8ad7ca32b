/*
 * Builds six small XML documents that differ only in which looked-up strings fill the root's two
 * attribute values and the section's name. Each private builder creates a new XmlDocument, appends
 * a declaration, and builds a root element with two attributes and one section holding the
 * caller's two values as child elements. It then attaches the root and returns the document
 * unsaved. All names and fixed values come from ResourceStrings.TextEntries.Ushn1vyok by integer
 * index, and indices 2758, 2768, 2778, 2798, 2818, 2892, 2906 and 2930 are shared by every
 * builder. No state is kept between calls, so each call returns a fresh, independent document.
 */
using System.Runtime.CompilerServices;
using System.Xml;

namespace MakeElectricalInvoice
{
	public partial class MakeInv : IMakeInv
	{
		/// <summary>
		/// NoInlining stops the JIT from inlining this builder, so it stays a distinct frame in
		/// stack traces; the same attribute sits on every builder below.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private XmlDocument BuildSellerDocument(string firstValue, string secondValue)
		{
			XmlDocument xmlDocument = new XmlDocument();
			// The third argument is null, so no standalone attribute is written. XmlDocument
			// rejects any version string other than 1.0, so if the string at index 2758 held
			// anything else this call would throw.
			XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration(ResourceStrings.TextEntries.Ushn1vyok(2758), ResourceStrings.TextEntries.Ushn1vyok(2768), null);
			// The declaration is appended first because an XmlDocument accepts a declaration only
			// as its first node.
			xmlDocument.AppendChild(newChild);
			// A bare name gives an element with no namespace URI; the root is built detached and
			// joins the document only at the end.
			XmlElement rootElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2778));
			// The attribute names at 2798 and 2818 are common to all builders, and only the values
			// change: here 3100 and 3112, Buyer 3176/3188, Item 3276/3290, Tax 3350/3362, Summary
			// 3418/3434, Payment 3498/3510.
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(3100));
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(3112));
			XmlElement sectionElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(3132));
			// The attribute at index 2892 gets the same string as the section's own element name,
			// index 3132, so changing the section means changing both uses together.
			sectionElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), ResourceStrings.TextEntries.Ushn1vyok(3132));
			rootElement.AppendChild(sectionElement);
			XmlElement firstElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2906));
			sectionElement.AppendChild(firstElement);
			// InnerText stores the value as one text node, so characters such as < or & are
			// escaped when the document is written rather than read as markup.
			firstElement.InnerText = firstValue;
			XmlElement secondElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2930));
			sectionElement.AppendChild(secondElement);
			secondElement.InnerText = secondValue;
			// The root is attached last, once its subtree is complete; a document allows one
			// top-level element, so appending another element here would throw.
			xmlDocument.AppendChild(rootElement);
			// Nothing is saved here, so serialization and the output encoding are left to the
			// caller.
			return xmlDocument;
		}

		/// <summary>
		/// Same shape as BuildSellerDocument; only the root attribute values at 3176 and 3188 and
		/// the section name at 3200 differ.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private XmlDocument BuildBuyerDocument(string firstValue, string secondValue)
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration(ResourceStrings.TextEntries.Ushn1vyok(2758), ResourceStrings.TextEntries.Ushn1vyok(2768), null);
			xmlDocument.AppendChild(newChild);
			XmlElement rootElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2778));
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(3176));
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(3188));
			XmlElement sectionElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(3200));
			sectionElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), ResourceStrings.TextEntries.Ushn1vyok(3200));
			rootElement.AppendChild(sectionElement);
			XmlElement firstElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2906));
			sectionElement.AppendChild(firstElement);
			firstElement.InnerText = firstValue;
			XmlElement secondElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2930));
			sectionElement.AppendChild(secondElement);
			secondElement.InnerText = secondValue;
			xmlDocument.AppendChild(rootElement);
			return xmlDocument;
		}

		/// <summary>
		/// Same shape as BuildSellerDocument, with root attribute values at 3276 and 3290 and the
		/// section name at 3304.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private XmlDocument BuildItemDocument(string firstValue, string secondValue)
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration(ResourceStrings.TextEntries.Ushn1vyok(2758), ResourceStrings.TextEntries.Ushn1vyok(2768), null);
			xmlDocument.AppendChild(newChild);
			XmlElement rootElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2778));
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(3276));
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(3290));
			XmlElement sectionElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(3304));
			// As in every builder, the section's attribute value repeats its element name, here
			// index 3304.
			sectionElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), ResourceStrings.TextEntries.Ushn1vyok(3304));
			rootElement.AppendChild(sectionElement);
			XmlElement firstElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2906));
			sectionElement.AppendChild(firstElement);
			firstElement.InnerText = firstValue;
			XmlElement secondElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2930));
			sectionElement.AppendChild(secondElement);
			secondElement.InnerText = secondValue;
			xmlDocument.AppendChild(rootElement);
			return xmlDocument;
		}

		/// <summary>
		/// Same shape as BuildSellerDocument, with root attribute values at 3350 and 3362 and the
		/// section name at 3374.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private XmlDocument BuildTaxDocument(string firstValue, string secondValue)
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration(ResourceStrings.TextEntries.Ushn1vyok(2758), ResourceStrings.TextEntries.Ushn1vyok(2768), null);
			xmlDocument.AppendChild(newChild);
			XmlElement rootElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2778));
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(3350));
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(3362));
			XmlElement sectionElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(3374));
			sectionElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), ResourceStrings.TextEntries.Ushn1vyok(3374));
			rootElement.AppendChild(sectionElement);
			XmlElement firstElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2906));
			sectionElement.AppendChild(firstElement);
			firstElement.InnerText = firstValue;
			XmlElement secondElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2930));
			sectionElement.AppendChild(secondElement);
			secondElement.InnerText = secondValue;
			xmlDocument.AppendChild(rootElement);
			return xmlDocument;
		}

		/// <summary>
		/// Same shape as BuildSellerDocument, with root attribute values at 3418 and 3434 and the
		/// section name at 3450.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private XmlDocument BuildSummaryDocument(string firstValue, string secondValue)
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration(ResourceStrings.TextEntries.Ushn1vyok(2758), ResourceStrings.TextEntries.Ushn1vyok(2768), null);
			xmlDocument.AppendChild(newChild);
			XmlElement rootElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2778));
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(3418));
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(3434));
			XmlElement sectionElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(3450));
			sectionElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), ResourceStrings.TextEntries.Ushn1vyok(3450));
			rootElement.AppendChild(sectionElement);
			XmlElement firstElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2906));
			sectionElement.AppendChild(firstElement);
			firstElement.InnerText = firstValue;
			XmlElement secondElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2930));
			sectionElement.AppendChild(secondElement);
			secondElement.InnerText = secondValue;
			xmlDocument.AppendChild(rootElement);
			return xmlDocument;
		}

		/// <summary>
		/// Same shape as BuildSellerDocument, with root attribute values at 3498 and 3510 and the
		/// section name at 3522.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private XmlDocument BuildPaymentDocument(string firstValue, string secondValue)
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration(ResourceStrings.TextEntries.Ushn1vyok(2758), ResourceStrings.TextEntries.Ushn1vyok(2768), null);
			xmlDocument.AppendChild(newChild);
			XmlElement rootElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2778));
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2798), ResourceStrings.TextEntries.Ushn1vyok(3498));
			rootElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2818), ResourceStrings.TextEntries.Ushn1vyok(3510));
			XmlElement sectionElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(3522));
			sectionElement.SetAttribute(ResourceStrings.TextEntries.Ushn1vyok(2892), ResourceStrings.TextEntries.Ushn1vyok(3522));
			rootElement.AppendChild(sectionElement);
			// The child names at 2906 and 2930 are shared by all six builders, so readers of any
			// of these documents find the two values under the same element names.
			XmlElement firstElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2906));
			sectionElement.AppendChild(firstElement);
			firstElement.InnerText = firstValue;
			XmlElement secondElement = xmlDocument.CreateElement(ResourceStrings.TextEntries.Ushn1vyok(2930));
			sectionElement.AppendChild(secondElement);
			secondElement.InnerText = secondValue;
			xmlDocument.AppendChild(rootElement);
			return xmlDocument;
		}
	}
}
