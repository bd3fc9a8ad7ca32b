/*
 * A COM-visible component that prepares its process once in the constructor, then answers requests
 * through ConnectKPMake. Construction points the working directory at the assembly's folder,
 * configures log4net, clears and registers five services, loads four SQL scripts and seeds one
 * property if it is empty. ConnectKPMake reads the authorization node from the request header and
 * compares it with CertPassword. It then maps the result of CheckCardStatus, plus a TaxpayerId
 * check, to an output document and a numeric code. Callers must therefore set CertPassword and
 * TaxpayerId before calling ConnectKPMake; the outcome comes back in RetCode and the out document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core.Util;
using log4net;

namespace MakeElectricalInvoice
{
	[Guid("46CF52D4-3C7E-4FBD-BEC3-568B38CF6727")]
	[ProgId("MakeElectricalInvoice.MakeInv")]
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public partial class MakeInv : IMakeInv
	{
		/// <summary>
		/// Static, so every instance shares it; it picks the base directory for the SQL scripts in
		/// the constructor: true uses the assembly folder, false uses a subfolder of
		/// GetDefaultSetting().
		/// </summary>
		private static bool isInitialized;

		private TaxCard taxCard;

		private ILog logger;

		private string stateText;

		public static string ConfigPath;

		public static int limitDay;

		public static bool isDebug;

		private bool isBatch;

		/// <summary>
		/// Expected authorization code, set through CertPassword; ConnectKPMake rejects with -5 any
		/// request whose header code differs from it.
		/// </summary>
		private string authCode;

		private string inputXml;

		private string resultMessage;

		/// <summary>
		/// Last code from ConnectKPMake: -100 means no detail node, -5 a wrong authorization code
		/// or status 8, -6 status 5, and -3 a taxpayer mismatch; any other status passes through
		/// unchanged.
		/// </summary>
		private int resultCode;

		/// <summary>
		/// For a card status of 0 to succeed, this must be non-empty and equal to
		/// GetTaxCode(taxCard).
		/// </summary>
		private string taxpayerId;

		private int invType;

		private string invoiceCode;

		private string invoiceNumber;

		private string taxDeviceNo;

		private string outBuffer;

		private int packetSize;

		private string devicePin;

		private string outXmlFile;

		private string message;

		private List<int> invTypeCodes;

		private List<InvVolumeApp> invVolumes;

		private bool hasInvoiceVolumes;

		private bool hasTypeCode;

		private string errorCode;

		private string errorMessage;

		private bool hasTaxCardError;

		private string defaultValue;

		private static Comparison<InvVolumeApp> volumeComparer;

		public string CertPassword
		{
			get
			{
				return authCode;
			}
			set
			{
				authCode = value; 
			}
		}

		public string XmlIn
		{
			get
			{
				return inputXml;
			}
			set
			{
				inputXml = value;
			}
		}

		public string XmlOut
		{
			get
			{
				return resultMessage;
			}
			set
			{
				resultMessage = value;
			}
		}

		public int RetCode
		{
			get
			{
				return resultCode;
			}
			set
			{
				resultCode = value;
			}
		}

		public string TaxpayerId
		{
			get
			{
				return taxpayerId;
			}
			set
			{
				taxpayerId = value;
			}
		}

		public int InvType
		{
			get
			{
				return invType;
			}
			set
			{
				invType = value;
			}
		}

		public string InvoiceCode
		{
			get
			{
				return invoiceCode;
			}
			set
			{
				invoiceCode = value;
			}
		}

		public string InvoiceNumber
		{
			get
			{
				return invoiceNumber;
			}
			set
			{
				invoiceNumber = value;
			}
		}

		public string TaxDeviceNo
		{
			get
			{
				return taxDeviceNo;
			}
			set
			{
				taxDeviceNo = value;
			}
		}

		public string Outbuff
		{
			get
			{
				return outBuffer;
			}
			set
			{
				outBuffer = value;
			}
		}

		public int Psize
		{
			get
			{
				return packetSize;
			}
			set
			{
				packetSize = value;
			}
		}

		public string Skppin
		{
			get
			{
				return devicePin;
			}
			set
			{
				devicePin = value;
			}
		}

		public string OutXmlFile
		{
			get
			{
				return outXmlFile;
			}
			set
			{
				outXmlFile = value;
			}
		}

		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}

		public MakeInv()
		{
			taxCard = null;
			logger = LogUtil.GetLogger<MakeInv>();
			stateText = ResourceStrings.TextEntries.Ushn1vyok(370);
			isBatch = true;
			invTypeCodes = new List<int>();

			invVolumes = new List<InvVolumeApp>();
			hasInvoiceVolumes = false;
			hasTypeCode = false;
			hasTaxCardError = false;
			defaultValue = string.Empty;

			// The working directory is moved to the DLL's folder first, so the relative log4net
			// config file and currentDirectory below resolve beside the assembly rather than in
			// the host process's folder.
			SetCurrentDirectory(GetDirectoryOf(GetAssemblyLocation(GetExecutingAssembly())));
			logger = LogUtil.GetLogger<MakeInv>();
			ConfigureLog4net(new FileInfo(ResourceStrings.TextEntries.Ushn1vyok(406)));

			InvType = -1;
			resultMessage = "";

			string currentDirectory = (string)GetCurrentDirectory();
			LogInfo(logger, ConcatStrings(ResourceStrings.TextEntries.Ushn1vyok(474), currentDirectory));
			LogInfo(logger, ResourceStrings.TextEntries.Ushn1vyok(514));

			ClearServices();
			RegisterPubService(ResourceStrings.TextEntries.Ushn1vyok(570), ResourceStrings.TextEntries.Ushn1vyok(636), ResourceStrings.TextEntries.Ushn1vyok(686), null);
			RegisterPubService(ResourceStrings.TextEntries.Ushn1vyok(764), ResourceStrings.TextEntries.Ushn1vyok(842), ResourceStrings.TextEntries.Ushn1vyok(896), null);
			RegisterPubService(ResourceStrings.TextEntries.Ushn1vyok(976), ResourceStrings.TextEntries.Ushn1vyok(1048), ResourceStrings.TextEntries.Ushn1vyok(1098), null);
			RegisterPubService(ResourceStrings.TextEntries.Ushn1vyok(1158), ResourceStrings.TextEntries.Ushn1vyok(1048), ResourceStrings.TextEntries.Ushn1vyok(1226), null);
			RegisterPubService(ResourceStrings.TextEntries.Ushn1vyok(1282), ResourceStrings.TextEntries.Ushn1vyok(1382), ResourceStrings.TextEntries.Ushn1vyok(1432), null);

			string sqlPath = "";
			// Both branches load the same four scripts (entries 1534, 1600, 1698, 1764) in the
			// same order; only the base directory differs.
			if (isInitialized)
			{
				sqlPath = (string)CombinePath(currentDirectory, ResourceStrings.TextEntries.Ushn1vyok(1534));
				LoadPluginSql(sqlPath);
				sqlPath = (string)CombinePath(currentDirectory, ResourceStrings.TextEntries.Ushn1vyok(1600));
				LoadPluginSql(sqlPath);
				sqlPath = (string)CombinePath(currentDirectory, ResourceStrings.TextEntries.Ushn1vyok(1698));
				LoadPluginSql(sqlPath);
				sqlPath = (string)CombinePath(currentDirectory, ResourceStrings.TextEntries.Ushn1vyok(1764));
				LoadPluginSql(sqlPath);
			}
			else
			{
				sqlPath = (string)CombinePaths(GetDefaultSetting(), ResourceStrings.TextEntries.Ushn1vyok(1830), ResourceStrings.TextEntries.Ushn1vyok(1534));
				LoadPluginSql(sqlPath);
				sqlPath = (string)CombinePaths(GetDefaultSetting(), ResourceStrings.TextEntries.Ushn1vyok(1830), ResourceStrings.TextEntries.Ushn1vyok(1600));
				LoadPluginSql(sqlPath);
				sqlPath = (string)CombinePaths(GetDefaultSetting(), ResourceStrings.TextEntries.Ushn1vyok(1830), ResourceStrings.TextEntries.Ushn1vyok(1698));
				LoadPluginSql(sqlPath);
				sqlPath = (string)CombinePaths(GetDefaultSetting(), ResourceStrings.TextEntries.Ushn1vyok(1830), ResourceStrings.TextEntries.Ushn1vyok(1764));
				LoadPluginSql(sqlPath);
			}

			LogInfo(logger, ResourceStrings.TextEntries.Ushn1vyok(1840));
			// A stored value is left alone; a null or empty one is replaced with the default
			// setting path, so later reads of this property always get a value.
			object configuredValue = GetPropertyValue(ResourceStrings.TextEntries.Ushn1vyok(1896));
			if (configuredValue == null || AreStringsEqual(configuredValue, ""))
			{
				SetPropertyValue(ResourceStrings.TextEntries.Ushn1vyok(1896), GetDefaultSetting());
			}
		}

		/// <summary>
		/// Returns the same field as the XmlOut getter, for callers that use a method call instead
		/// of a property.
		/// </summary>
		public string getXmlOut()
		{
			return resultMessage;
		}

		/// <summary>
		/// The native side can write into the supplied arrays but cannot resize them, so the caller
		/// fixes the length of OutData before the call.
		/// </summary>
		[DllImport("IdeaDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int EncodeData(byte[] Data, byte[] key, byte[] OutData, byte[] mes);

        /// <summary>
        /// 主执行函数
        /// </summary>
        /// <param name="docIn"></param>
        /// <param name="docOut"></param>
        /// <returns></returns>
        public int ConnectKPMake(XmlDocument docIn, out XmlDocument docOut)
		{
			// An out parameter must be assigned on every path, so an empty document is set first;
			// each branch below then replaces it.
			docOut = new XmlDocument();
			XmlNode businessNode = (XmlNode)SelectXmlNode(docIn, ResourceStrings.TextEntries.Ushn1vyok(1918));
			XmlNode requestNode = (XmlNode)SelectXmlNode(businessNode, ResourceStrings.TextEntries.Ushn1vyok(1940));
			XmlNode headerNode = (XmlNode)SelectXmlNode(requestNode, ResourceStrings.TextEntries.Ushn1vyok(1982));
			XmlNode authNode = (XmlNode)SelectXmlNode(headerNode, ResourceStrings.TextEntries.Ushn1vyok(2016));
			// Unlike the header chain, the detail node is selected from the document root, so its
			// presence does not depend on the business, request or header nodes.
			XmlNode detailNode = (XmlNode)SelectXmlNode(docIn, ResourceStrings.TextEntries.Ushn1vyok(2028));

			if (detailNode == null)
			{
				resultCode = -100;
				docOut = CreateXmlDocument("", ResourceStrings.TextEntries.Ushn1vyok(2134));
				return resultCode;
			}

			// This check runs before the card is queried, so a wrong code returns -5 without
			// calling CheckCardStatus.
			if (AreStringsDifferent(authCode, GetInnerText(authNode)))
			{
				LogError(logger, ResourceStrings.TextEntries.Ushn1vyok(2258));
				docOut = CreateXmlDocument(ResourceStrings.TextEntries.Ushn1vyok(2308), ResourceStrings.TextEntries.Ushn1vyok(2320));
				resultCode = -5;
				return resultCode;
			}
			authCode = (string)GetInnerText(SelectXmlNode(headerNode, ResourceStrings.TextEntries.Ushn1vyok(2016)));

			try
			{
				// Status mapping: 0 goes on to the taxpayer check; 3 and 99 keep their value; 5
				// becomes -6; 8 becomes -5, the same code as a bad authorization. Any other value
				// keeps its number, and that number is also added to the end of the message. For
				// example, status 7 returns 7 with entry 2496 followed by "7".
				resultCode = CheckCardStatus();
				if (resultCode == 0)
				{
					// A null or empty TaxpayerId fails even if the card's tax code is empty too,
					// because the emptiness test short-circuits before the comparison.
					bool matched = !IsNullOrEmptyString(taxpayerId) && StringEquals(taxpayerId, GetTaxCode(taxCard));
					if (!matched)
					{
						resultCode = -3;
						docOut = CreateXmlDocument(ResourceStrings.TextEntries.Ushn1vyok(2362), ResourceStrings.TextEntries.Ushn1vyok(2374));
					}
					else
					{
						docOut = CreateXmlDocument(ResourceStrings.TextEntries.Ushn1vyok(2386), ResourceStrings.TextEntries.Ushn1vyok(2398));
					}
				}
				else if (resultCode == 3)
				{
					docOut = CreateXmlDocument(ResourceStrings.TextEntries.Ushn1vyok(2362), ResourceStrings.TextEntries.Ushn1vyok(2406));
				}
				else if (resultCode == 5)
				{
					resultCode = -6;
					docOut = CreateXmlDocument(ResourceStrings.TextEntries.Ushn1vyok(2308), ResourceStrings.TextEntries.Ushn1vyok(2424));
				}
				else if (resultCode == 8)
				{
					resultCode = -5;
					docOut = CreateXmlDocument(ResourceStrings.TextEntries.Ushn1vyok(2308), ResourceStrings.TextEntries.Ushn1vyok(2450));
				}
				else if (resultCode == 99)
				{
					docOut = CreateXmlDocument(ResourceStrings.TextEntries.Ushn1vyok(2484), ResourceStrings.TextEntries.Ushn1vyok(2496));
				}
				else
				{
					docOut = CreateXmlDocument(ResourceStrings.TextEntries.Ushn1vyok(2508), (string)ConcatStrings(ResourceStrings.TextEntries.Ushn1vyok(2496), resultCode.ToString()));
				}
			}
			catch (Exception ex)
			{
				// resultCode is set to -1 here, so a failing step never returns a stale success
				// code; the output document carries the exception text.
				resultCode = -1;
				docOut = CreateXmlDocument(ResourceStrings.TextEntries.Ushn1vyok(2520), (string)ConcatStrings(ResourceStrings.TextEntries.Ushn1vyok(2532), GetExceptionMessage(ex)));
			}
			return resultCode;
		}
	}
}
