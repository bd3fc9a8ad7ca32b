/*
 * Declares a COM interface whose twelve operations each have a fixed dispatch ID for late-bound
 * callers. Most share the same four leading string arguments, four also take a server address and
 * port, and all return an int except getXmlOut, which returns a string.
 */
using System;
using System.Runtime.InteropServices;

namespace MakeElectricalInvoice
{
	/// <summary>
	/// The GUID is the interface's COM identity, so changing it stops already-registered clients
	/// from finding the interface.
	/// </summary>
	[Guid("49219A0E-9496-4113-9F8D-594DFDAE4942")]
	public interface IMakeInv
	{
		/// <summary>
		/// Late-bound callers bind to these DispId values, so renumbering or reusing one sends
		/// existing calls to a different method.
		/// </summary>
		[DispId(1)]
		int IssueElectronicInvoice(string nsrsbh1, string skpbh1, string skppin1, string capin1, string input1);

		[DispId(2)]
		int queryVolume(string nsrsbh1, string skpbh1, string skppin1, string capin1);

		[DispId(3)]
		int getCardStatus(string nsrsbh1, string skpbh1, string skppin1, string capin1);

		[DispId(4)]
		int buyInvoice(string nsrsbh1, string skpbh1, string skppin1, string capin1, string input1);

		[DispId(5)]
		int GetElectronicInvoiceInfo(string nsrsbh1, string skpbh1, string skppin1, string capin1, string fpdm1, string fphm1);

		[DispId(6)]
		string getXmlOut();

		[DispId(7)]
		int setaqm(string input1);

		[DispId(8)]
		int UploadElectronicInvoice(string nsrsbh1, string skpbh1, string skppin1, string capin1, string svrip1, string svrport1, string input1);

		[DispId(9)]
		int UploadInvoiceResult(string nsrsbh1, string skpbh1, string skppin1, string capin1, string svrip1, string svrport1, string input1);

		[DispId(10)]
		int ReportInvoiceData(string nsrsbh1, string skpbh1, string skppin1, string capin1, string svrip1, string svrport1, string input1);

		[DispId(11)]
		int ReportInvoiceMonitoring(string nsrsbh1, string skpbh1, string skppin1, string capin1, string svrip1, string svrport1, string input1);

		[DispId(12)]
		int QueryInvoiceByNumber(string fpdm1, string fphm1, string fpzl1, string nsrsbh1, string capin1);
	}
}
