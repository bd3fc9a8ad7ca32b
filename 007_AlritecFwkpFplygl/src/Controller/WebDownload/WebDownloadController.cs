/*
 * Requests new invoice volumes from the tax authority's server over HTTPS and writes each reply
 * into the tax card. Execute collects the requested volumes from a dialog.
 * ElectricDownloadAllVolumes then walks them, building each request with CreateXmlStr from the
 * volume the card reports through NInvGetUnlockInvoice and the requested one, and hands each reply
 * to ParseDownloadRsp. ParseDownloadRsp writes confirmations and signed invoice data to the card,
 * appends confirmed volumes to invList, and raises the shared error flags that the loops check to
 * stop early. The flags are only ever set to true after construction, so an instance serves a
 * single Execute call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.Common;
using Alritec.Fwkp.Fplygl.Form.Commonly;
using Alritec.Fwkp.Fplygl.Form.WebDownload;
using Alritec.FTaxBase;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using InvoiceVolume.Utilities;
using log4net;

namespace Alritec.Fwkp.Fplygl.Controller.WebDownload
{
	public class WebDownloadController
	{
		private TaxCard taxCard;

		private List<InvVolumeApp> invList;

		/// <summary>
		/// Set when a card write fails for a type that InvoiceHelper.IsNormalInvType accepts, or
		/// when the server rejects a request; later requests of that family are then skipped.
		/// </summary>
		private bool errZpKpj;

		/// <summary>
		/// Same as errZpKpj, for types that InvoiceHelper.IsLockableInvType accepts.
		/// </summary>
		private bool errPtKpj;

		/// <summary>
		/// Set when the card answers InvRead with code 9501; it stops both download loops.
		/// </summary>
		private bool errAuth;

		/// <summary>
		/// Set when the server's downloadResult starts with 00; it ends the current pass and the
		/// repeat loop in Execute.
		/// </summary>
		private bool errGet;

		/// <summary>
		/// Set when HttpsSender.SendMsg returns non-zero.
		/// </summary>
		private bool errOther;

		/// <summary>
		/// isElectric is set when the chosen requests contain type 51. electricApplyNum is the
		/// count entered in the manual dialog, and electricDownloadNum sums the Number of confirmed
		/// type-51 volumes; Execute repeats passes until the second reaches the first.
		/// </summary>
		private bool isElectric;

		private int electricApplyNum;

		private int electricDownloadNum;

		private ILog logger;

		/// <summary>
		/// Base path for the copies of requests and replies that are saved when TestHttps is true.
		/// </summary>
		private string CliesAuthFile;

		private bool TestHttps;

		public WebDownloadController()
		{
			taxCard = TaxCardFactory.CreateTaxCard();
			invList = new List<InvVolumeApp>();
			errZpKpj = false;
			errPtKpj = false;
			errAuth = false;
			errGet = false;
			errOther = false;
			isElectric = false;
			electricApplyNum = 0;
			electricDownloadNum = 0;
			logger = LogUtil.GetLogger<WebDownloadController>();
			CliesAuthFile = System.IO.Path.Combine(PropertyUtil.GetValue("BaseFilesDir"), "HttpsClientAuth.xml");
			TestHttps = false;
		}

		/// <summary>
		/// Builds the downloadReqMsg body: a key element with the card's identity, then an optional
		/// volumeReqInfo for reqVol carrying invPwd as randSeed, and an optional invInfo for
		/// AuthInfoVol carrying the card's authorization bytes in Base64. Either volume may be
		/// null, and its section is then left out.
		/// </summary>
		private string CreateXmlStr(InvVolumeApp AuthInfoVol, InvVolumeApp reqVol, string invPwd, bool isGetNext)
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration("1.0", "GBK", null);
			xmlDocument.PreserveWhitespace = false;
			xmlDocument.AppendChild(newChild);
			XmlElement xmlElement = xmlDocument.CreateElement("downloadReqMsg");
			xmlDocument.AppendChild(xmlElement);
			XmlElement xmlElement2 = xmlDocument.CreateElement("key");
			xmlElement.AppendChild(xmlElement2);
			XmlElement xmlElement3 = xmlDocument.CreateElement("infoTaxpayerID");
			xmlElement3.InnerText = taxCard.TaxCode;
			xmlElement2.AppendChild(xmlElement3);
			XmlElement xmlElement4 = xmlDocument.CreateElement("infoTaxpayerIDCheck");
			xmlElement4.InnerText = DownloadCommon.GetDecimalStr(taxCard.Get9BitHashTaxCode());
			xmlElement2.AppendChild(xmlElement4);
			XmlElement xmlElement5 = xmlDocument.CreateElement("zipCode");
			xmlElement5.InnerText = taxCard.CompressCode;
			xmlElement2.AppendChild(xmlElement5);
			XmlElement xmlElement6 = xmlDocument.CreateElement("areaCode");
			xmlElement6.InnerText = taxCard.RegionCode;
			xmlElement2.AppendChild(xmlElement6);
			XmlElement xmlElement7 = xmlDocument.CreateElement("machineType");
			xmlElement7.InnerText = taxCard.Machine.ToString();
			xmlElement2.AppendChild(xmlElement7);
			XmlElement xmlElement8 = xmlDocument.CreateElement("invoiceControlDataNumber");
			xmlElement8.InnerText = taxCard.GetInvControlNum();
			xmlElement2.AppendChild(xmlElement8);
			XmlElement xmlElement9 = xmlDocument.CreateElement("checkCode");
			xmlElement9.InnerText = taxCard.StateInfo.DriverVersion;
			xmlElement2.AppendChild(xmlElement9);
			// isGetNext adds source=1; only CheckAndInitAuthCode passes true, and only when the
			// machine is not 0.
			if (isGetNext)
			{
				XmlElement xmlElement10 = xmlDocument.CreateElement("source");
				xmlElement10.InnerText = "1";
				xmlElement2.AppendChild(xmlElement10);
			}
			if (null != reqVol)
			{
				XmlElement xmlElement11 = xmlDocument.CreateElement("volumeReqInfo");
				xmlElement2.AppendChild(xmlElement11);
				XmlElement xmlElement12 = xmlDocument.CreateElement("InvType");
				xmlElement12.InnerText = reqVol.InvType.ToString();
				xmlElement11.AppendChild(xmlElement12);
				XmlElement xmlElement13 = xmlDocument.CreateElement("TypeCode");
				xmlElement13.InnerText = reqVol.TypeCode;
				xmlElement11.AppendChild(xmlElement13);
				XmlElement xmlElement14 = xmlDocument.CreateElement("HeadCode");
				xmlElement14.InnerText = reqVol.HeadCode.ToString();
				xmlElement11.AppendChild(xmlElement14);
				XmlElement xmlElement15 = xmlDocument.CreateElement("Number");
				xmlElement15.InnerText = reqVol.Number.ToString();
				xmlElement11.AppendChild(xmlElement15);
				XmlElement xmlElement16 = xmlDocument.CreateElement("randSeed");
				xmlElement16.InnerText = invPwd;
				xmlElement11.AppendChild(xmlElement16);
			}
			if (null != AuthInfoVol)
			{
				XmlElement xmlElement17 = xmlDocument.CreateElement("invInfo");
				xmlElement2.AppendChild(xmlElement17);
				XmlElement xmlElement13 = xmlDocument.CreateElement("InvType");
				xmlElement13.InnerText = AuthInfoVol.InvType.ToString();
				xmlElement17.AppendChild(xmlElement13);
				XmlElement xmlElement14 = xmlDocument.CreateElement("TypeCode");
				xmlElement14.InnerText = AuthInfoVol.TypeCode;
				xmlElement17.AppendChild(xmlElement14);
				XmlElement xmlElement15 = xmlDocument.CreateElement("HeadCode");
				xmlElement15.InnerText = AuthInfoVol.HeadCode.ToString();
				xmlElement17.AppendChild(xmlElement15);
				XmlElement xmlElement16 = xmlDocument.CreateElement("Number");
				xmlElement16.InnerText = AuthInfoVol.Number.ToString();
				xmlElement17.AppendChild(xmlElement16);
				// The authorization is read from the card on each call that has an AuthInfoVol.
				byte[] array = taxCard.NInvGetAuthorization();
				XmlElement xmlElement18 = xmlDocument.CreateElement("authorizeFile");
				xmlElement18.InnerText = Convert.ToBase64String(array);
				xmlElement17.AppendChild(xmlElement18);
			}
			xmlDocument.PreserveWhitespace = true;
			if (TestHttps)
			{
				xmlDocument.Save(CliesAuthFile + "ClientDownloadReqMsg.xml");
			}
			return xmlDocument.InnerXml;
		}

		/// <summary>
		/// Applies one server reply to the card and records the outcome in invList,
		/// electricDownloadNum and the error flags. On any card failure it shows the card's error
		/// and returns at once, so later sections of the same reply are not applied.
		/// </summary>
		private void ParseDownloadRsp(XmlDocument recvXmlDoc)
		{
			XmlNode resultNode = recvXmlDoc.SelectSingleNode("downloadRspMsg/resultMsg/downloadResult");
			XmlNode errMsgNode = recvXmlDoc.SelectSingleNode("downloadRspMsg/resultMsg/errMsg");
			// Codes starting with 00, and the code 04, carry data to apply; any other code is a
			// rejection that marks both families failed.
			if (resultNode.InnerText.StartsWith("00") || resultNode.InnerText.Equals("04"))
			{
				List<InvVolumeApp> list = new List<InvVolumeApp>();
				XmlNode dataNode = recvXmlDoc.SelectSingleNode("downloadRspMsg/data");
				string signData = string.Empty;
				string volumeInvType = string.Empty;
				string invInfoType = string.Empty;
				string authorizeFile = string.Empty;
				XmlNodeList childNodes = dataNode.ChildNodes;
				bool hasVolumeReqInfo = false;
				bool hasInvInfo = false;
				// Only the InvType and payload of each section are read and other children are
				// ignored; if a section appears twice, its last values win.
				foreach (XmlNode item in childNodes)
				{
					XmlElement xmlElement = (XmlElement)item;
					if (xmlElement.Name.Equals("volumeReqInfo"))
					{
						hasVolumeReqInfo = true;
						XmlNodeList childNodes2 = xmlElement.ChildNodes;
						foreach (XmlNode item2 in childNodes2)
						{
							XmlNode xmlNode4 = item2;
							if (xmlNode4.Name.Equals("InvType"))
							{
								volumeInvType = xmlNode4.InnerText;
							}
							else if (xmlNode4.Name.Equals("authorizeFile"))
							{
								authorizeFile = xmlNode4.InnerText;
							}
						}
					}
					else if (xmlElement.Name.Equals("invInfo"))
					{
						hasInvInfo = true;
						XmlNodeList childNodes3 = xmlElement.ChildNodes;
						foreach (XmlNode item3 in childNodes3)
						{
							XmlNode xmlNode5 = item3;
							if (xmlNode5.Name.Equals("InvType"))
							{
								invInfoType = xmlNode5.InnerText;
							}
							else if (xmlNode5.Name.Equals("signData"))
							{
								signData = xmlNode5.InnerText;
							}
						}
					}
				}
				// volumeReqInfo confirms the volume the card currently holds: its details are read
				// from the card before the confirmation is written, and the volume is recorded in
				// invList only if the write succeeds.
				if (hasVolumeReqInfo)
				{
					InvVolumeApp invVolumeApp = new InvVolumeApp();
					int num = Convert.ToInt32(volumeInvType);
					UnlockInvoice unlockInvoice = taxCard.NInvGetUnlockInvoice(num);
					invVolumeApp.InvType = Convert.ToByte(unlockInvoice.Kind);
					invVolumeApp.TypeCode = unlockInvoice.TypeCode;
					invVolumeApp.HeadCode = Convert.ToUInt32(unlockInvoice.Number);
					invVolumeApp.Number = Convert.ToUInt16(unlockInvoice.Count);
					invVolumeApp.BuyNumber = Convert.ToUInt16(unlockInvoice.Count);
					invVolumeApp.BuyDate = taxCard.TaxClock;
					byte[] byteMsg = Convert.FromBase64String(authorizeFile);
					taxCard.NInvWirteConfirmResult(num, byteMsg, byteMsg.Length);
					if (0 != taxCard.RetCode)
					{
						MessageManager.ShowMsgBox(taxCard.ErrCode);
						// A failure marks only the family of the failing type, so
						// ElectricDownloadAllVolumes keeps going with the other family; a type in
						// neither family sets no flag.
						if (InvoiceHelper.IsNormalInvType(num))
						{
							errZpKpj = true;
						}
						else if (InvoiceHelper.IsLockableInvType(num))
						{
							errPtKpj = true;
						}
						return;
					}
					invList.Add(invVolumeApp);
					// Confirmed type-51 volumes add their count to electricDownloadNum, which
					// Execute compares with electricApplyNum.
					if (51 == invVolumeApp.InvType)
					{
						electricDownloadNum += invVolumeApp.Number;
					}
				}
				// invInfo carries signed invoice data that InvRead writes to the card for the
				// given type.
				if (hasInvInfo)
				{
					int num = Convert.ToInt32(invInfoType);
					byte[] byteMsg = Convert.FromBase64String(signData);
					taxCard.InvRead("FPXZ", byteMsg, byteMsg.Length, num);
					if (0 != taxCard.RetCode)
					{
						MessageManager.ShowMsgBox(taxCard.ErrCode);
						// Card code 9501 also sets errAuth, which stops every loop.
						if (9501 == taxCard.RetCode)
						{
							errAuth = true;
						}
						if (InvoiceHelper.IsNormalInvType(num))
						{
							errZpKpj = true;
						}
						else if (InvoiceHelper.IsLockableInvType(num))
						{
							errPtKpj = true;
						}
						return;
					}
				}
				// Even after successful writes, a 00-prefixed code sets errGet and so ends
				// downloading after this reply, while 04 leaves the loops running. For 00000002
				// the server's errMsg is shown as well.
				if (resultNode.InnerText.StartsWith("00"))
				{
					errGet = true;
					if (resultNode.InnerText.Equals("00000002"))
					{
						MessageManager.ShowMsgBox(errMsgNode.InnerText);
					}
				}
			}
			else
			{
				MessageManager.ShowMsgBox("开票机当前状态下，发行系统不支持该种发票的远程发行。", new string[1]
				{
					errMsgNode.InnerText
				});
				errZpKpj = true;
				errPtKpj = true;
			}
		}

		/// <summary>
		/// Returns true only when both types are in the same family, both normal or both lockable.
		/// A first type in neither family always gives false; for example, normal followed by
		/// lockable gives false.
		/// </summary>
		private bool IsInvTypeIdentify(int invType, int beforeInvType)
		{
			if (InvoiceHelper.IsNormalInvType(invType))
			{
				if (InvoiceHelper.IsNormalInvType(beforeInvType))
				{
					return true;
				}
				return false;
			}
			if (InvoiceHelper.IsLockableInvType(invType))
			{
				if (InvoiceHelper.IsLockableInvType(beforeInvType))
				{
					return true;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Sends one request per entry of reqList and stops on errAuth, errGet, a failed card read
		/// or send, or once both families have failed.
		/// </summary>
		private void ElectricDownloadAllVolumes(List<InvVolumeApp> reqList)
		{
			int num = 0;
			foreach (InvVolumeApp req in reqList)
			{
				if (errAuth || errGet)
				{
					break;
				}
				// num is the 1-based position of the current request and is counted before the
				// skips, so the look-ahead below still compares the right neighbours.
				num++;
				if (InvoiceHelper.IsNormalInvType(req.InvType) && errZpKpj)
				{
					continue;
				}
				if (InvoiceHelper.IsLockableInvType(req.InvType) && errPtKpj)
				{
					continue;
				}
				UnlockInvoice unlockInvoice = new UnlockInvoice();
				InvVolumeApp invVolumeApp = new InvVolumeApp();
				InvVolumeApp tmpReq = req;
				unlockInvoice = taxCard.NInvGetUnlockInvoice(tmpReq.InvType);
				if (0 != taxCard.RetCode)
				{
					MessageManager.ShowMsgBox(taxCard.ErrCode);
					break;
				}
				// When StructCompare returns true, no card volume is sent and the request goes out
				// alone; otherwise the card's volume is sent too, and CheckRepeat decides whether
				// the request duplicates it.
				bool flag = InvoiceHelper.StructCompare(unlockInvoice.Buffer);
				bool tmpCze;
				if (flag)
				{
					tmpCze = false;
				}
				else
				{
					invVolumeApp.InvType = Convert.ToByte(unlockInvoice.Kind);
					invVolumeApp.TypeCode = unlockInvoice.TypeCode;
					invVolumeApp.HeadCode = Convert.ToUInt32(unlockInvoice.Number);
					invVolumeApp.Number = Convert.ToUInt16(unlockInvoice.Count);
					tmpCze = DownloadCommon.CheckRepeat(invVolumeApp, tmpReq);
				}
				// A duplicate request is dropped, so only the card's volume goes out.
				if (tmpCze)
				{
					tmpReq = null;
				}
				if (flag)
				{
					invVolumeApp = null;
				}
				string recvXmlStr = string.Empty;
				// Mind the argument order: the request becomes the invInfo section with the card's
				// authorization, and the card's volume becomes volumeReqInfo with its unlock
				// buffer in Base64 as randSeed.
				int sendResult = HttpsSender.SendMsg("downloadRequest", CreateXmlStr(tmpReq, invVolumeApp, Convert.ToBase64String(unlockInvoice.Buffer), false), ref recvXmlStr);
				if (0 != sendResult)
				{
					MessageManager.ShowMsgBox(recvXmlStr);
					errOther = true;
					break;
				}
				XmlDocument xmlDocument = new XmlDocument();
				// Clearing XmlResolver keeps the parser from resolving external resources
				// referenced in the reply.
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml(recvXmlStr);
				if (TestHttps)
				{
					xmlDocument.Save(CliesAuthFile + "ClientDownloadResp.xml");
				}
				ParseDownloadRsp(xmlDocument);
				if (errZpKpj && errPtKpj)
				{
					break;
				}
				// After the last request of a family (the list ends, or the next request is in
				// another family), one more request is sent that carries only the volume the card
				// holds after this reply. For types normal, normal, lockable this happens after
				// positions 2 and 3. It is skipped for duplicates, where tmpReq is null.
				if (!tmpCze && (num == reqList.Count || (num != reqList.Count && !IsInvTypeIdentify(reqList[num - 1].InvType, reqList[num].InvType))))
				{
					unlockInvoice = taxCard.NInvGetUnlockInvoice(tmpReq.InvType);
					if (0 != taxCard.RetCode)
					{
						MessageManager.ShowMsgBox(taxCard.ErrCode);
						break;
					}
					int invType = Convert.ToByte(unlockInvoice.Kind);
					invVolumeApp = new InvVolumeApp();
					invVolumeApp.InvType = Convert.ToByte(unlockInvoice.Kind);
					invVolumeApp.TypeCode = unlockInvoice.TypeCode;
					invVolumeApp.HeadCode = Convert.ToUInt32(unlockInvoice.Number);
					invVolumeApp.Number = Convert.ToUInt16(unlockInvoice.Count);
					sendResult = HttpsSender.SendMsg("downloadRequest", CreateXmlStr(null, invVolumeApp, Convert.ToBase64String(unlockInvoice.Buffer), false), ref recvXmlStr);
					if (0 != sendResult)
					{
						MessageManager.ShowMsgBox(recvXmlStr);
						errOther = true;
						break;
					}
					XmlDocument xmlDocument2 = new XmlDocument();
					xmlDocument2.XmlResolver = null;
					xmlDocument2.LoadXml(recvXmlStr);
					if (TestHttps)
					{
						xmlDocument2.Save(CliesAuthFile + "ClientDownloadResp_Null.xml");
					}
					ParseDownloadRsp(xmlDocument2);
					if (errZpKpj && errPtKpj)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// True if any request has type 51; an empty list gives false.
		/// </summary>
		private bool hasDzfp(List<InvVolumeApp> reqList)
		{
			foreach (InvVolumeApp req in reqList)
			{
				if (51 == req.InvType)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Asks the card whether electronic invoices can still be written. It shows the card's
		/// message and returns false on an error code; otherwise it returns the card's answer, with
		/// the writable total in nCanWriteTotal.
		/// </summary>
		private bool CheckCanDownloadNum(out long nCanWriteTotal)
		{
			bool CanWriteByCount = false;
			nCanWriteTotal = 0L;
			string returnStr = taxCard.CanWriteInvCount(InvoiceType.Electronic, 1, out CanWriteByCount, out nCanWriteTotal);
			if (ToolUtil.GetReturnErrCode(returnStr) != 0)
			{
				MessageManager.ShowMsgBox(returnStr);
				return false;
			}
			return CanWriteByCount;
		}

		/// <summary>
		/// Runs before the electronic loop. It reads the card's volume for type 11 and, if one is
		/// present and not of type 51, sends it alone, using downloadRequestdzfp and source=1 when
		/// the machine is not 0. It returns false only when the card read or the send fails, and
		/// leaves any flags raised by the parsed reply for the caller's loop to check.
		/// </summary>
		private bool CheckAndInitAuthCode()
		{
			UnlockInvoice unlockInvoice = taxCard.NInvGetUnlockInvoice(11);
			if (taxCard.RetCode != 0)
			{
				MessageManager.ShowMsgBox(taxCard.ErrCode);
				return false;
			}
			if (!InvoiceHelper.StructCompare(unlockInvoice.Buffer))
			{
				InvVolumeApp invVolumeApp = new InvVolumeApp();
				invVolumeApp.InvType = Convert.ToByte(unlockInvoice.Kind);
				invVolumeApp.TypeCode = unlockInvoice.TypeCode;
				invVolumeApp.HeadCode = Convert.ToUInt32(unlockInvoice.Number);
				invVolumeApp.Number = Convert.ToUInt16(unlockInvoice.Count);
				if (51 == invVolumeApp.InvType)
				{
					return true;
				}
				string recvXmlStr = string.Empty;
				bool isElectric = (0 != taxCard.Machine) ? true : false;
				int num = HttpsSender.SendMsg((0 == taxCard.Machine) ? "downloadRequest" : "downloadRequestdzfp", CreateXmlStr(null, invVolumeApp, Convert.ToBase64String(unlockInvoice.Buffer), isElectric), ref recvXmlStr);
				if (0 != num)
				{
					MessageManager.ShowMsgBox(recvXmlStr);
					return false;
				}
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml(recvXmlStr);
				if (TestHttps)
				{
					xmlDocument.Save(CliesAuthFile + "ClientDownloadResp.xml");
				}
				ParseDownloadRsp(xmlDocument);
			}
			return true;
		}

		public void Execute()
		{
			if (InvoiceHelper.IsLockTimeReached())
			{
				MessageManager.ShowMsgBox("没有下载到新的发票，请联系系统管理员");
				return;
			}
			List<InvVolumeApp> list = new List<InvVolumeApp>();
			// Machine 0 offers the list dialog first: OK takes its selection, No switches to
			// manual entry, and anything else cancels. Other machines go straight to manual entry.
			if (0 == taxCard.Machine)
			{
				WebDownloadList webDownloadList = new WebDownloadList();
				DialogResult dialogResult = webDownloadList.ShowDialog();
				if (DialogResult.OK == dialogResult)
				{
					list = webDownloadList.reqInvList;
				}
				else if (DialogResult.No == dialogResult)
				{
					WebDownloadManual webDownloadManual = new WebDownloadManual();
					// A true errRetCode right after construction ends the command without showing
					// the dialog.
					if (webDownloadManual.errRetCode)
					{
						return;
					}
					if (webDownloadManual.ShowDialog() != DialogResult.OK)
					{
						return;
					}
					list = webDownloadManual.singleInvVolume;
					if (hasDzfp(list))
					{
						isElectric = true;
						electricApplyNum = webDownloadManual.electricApplyNum;
					}
				}
				else
				{
					return;
				}
			}
			else
			{
				WebDownloadManual webDownloadManual2 = new WebDownloadManual();
				if (webDownloadManual2.errRetCode)
				{
					return;
				}
				if (webDownloadManual2.ShowDialog() != DialogResult.OK)
				{
					webDownloadManual2.Close();
					return;
				}
				list = webDownloadManual2.singleInvVolume;
				if (hasDzfp(list))
				{
					isElectric = true;
					electricApplyNum = webDownloadManual2.electricApplyNum;
				}
			}
			if (isElectric)
			{
				if (CheckAndInitAuthCode())
				{
					// Passes repeat until the applied count is reached, a pass confirms nothing
					// more (a "04" reply that leaves the count as it was) or a flag stops them;
					// errZpKpj is not checked here. The first pass uses the dialog's list and
					// later passes ask only for the remainder: for example, 500 applied and 200
					// downloaded gives a request for 300, split by GetElectricDownloadVolumes.
					while (!errAuth && !errPtKpj && !errOther && !errGet && electricDownloadNum < electricApplyNum)
					{
						if (0 != electricDownloadNum)
						{
							int num = electricApplyNum - electricDownloadNum;
							list = DownloadCommon.GetElectricDownloadVolumes(51, num, 65535);
						}
						int passStart = electricDownloadNum;
						ElectricDownloadAllVolumes(list);
						if (electricDownloadNum == passStart)
						{
							break;
						}
					}
				}
			}
			else
			{
				ElectricDownloadAllVolumes(list);
			}
			// Nothing is shown when no volume was confirmed.
			if (invList.Count <= 0)
			{
				return;
			}
			InvInfoMsg invInfoMsg = new InvInfoMsg(OperationType.webDownload);
			invInfoMsg.InsertInvVolume(invList);
			invInfoMsg.ShowDialog();
			// Confirmed type-41 volumes then go to SetVolticketFormat.
			List<InvVolumeApp> list2 = InvoiceHelper.FilterByInvType(invList, 41);
			if (list2.Count <= 0)
			{
				return;
			}
			SetVolticketFormat setVolticketFormat = new SetVolticketFormat(list2, "远程下载发票");
			setVolticketFormat.ShowDialog();
		}
	}
}
