/*
 * Declares the operations an invoice issuing service must provide, as signatures only, with no
 * shared state or enforced call order. Being internal, it is visible only within its own assembly.
 * Lookups mostly key on InvoiceType2 values or string codes, and several methods pair an
 * InvoiceInfo with an Invoice business object.
 */
using System;
using Alritec.Fwkp.BusinessObject;

namespace App.InvoiceServices
{
	internal interface IInvoiceService
	{
		bool CanIssue(InvoiceType2 fplx);

		string[] GetInvoiceCodes(InvoiceType2 fplx);

		string GetTaxCode();

		string GetCorporation();

		string GetAddress();

		string GetTelephone();

		string GetAddressAndPhone();

		string GetBankAccount();

		string GetCardDate();

		string GetMachineCode();

		string[] GetAllInvoiceTypes();

		bool ValidateInvoice(InvoiceInfo fpxx);

		InvoiceInfo QueryInvoice(InvoiceType2 fplx, string invoiceCode, int invoiceNumber);

		bool IsInvoiceIssued(string p, InvoiceType2 fplx);

		bool IsCodeRegistered(string p);

		InvoiceInfo FindInvoice(string fplx);

		bool IfLegalInvoice(InvoiceInfo fpxx, Alritec.Fwkp.BusinessObject.Invoice invoice);

		string FormatNumber(string fplxdm);

		string GetErrorCode();

		string[] GetErrorParams();

		bool IsNumberUsed(string fplx);

		bool CopyInvoiceData(InvoiceInfo fpxx, Alritec.Fwkp.BusinessObject.Invoice invoice);

		string PadNumber(string p, int i);

		InvoiceInfo LoadInvoice(string p);

		InvoiceInfo LoadInvoiceByCode(string p);

		InvoiceInfo LoadRedInvoice(string fplx);

		bool YN_TCFP_RedInvoice(InvoiceInfo fpxx, Alritec.Fwkp.BusinessObject.Invoice invoice);

		decimal CalculateTax(string InvoiceNo, string InvoiceCode);

		/// <summary>
		/// Optional defaults declared here are compiled into callers that use this interface, so an
		/// implementation's own defaults never apply through it.
		/// </summary>
		bool CheckInvoice(InvoiceInfo fpxx, Alritec.Fwkp.BusinessObject.Invoice invoice, bool isBlank = false);

		bool IsOnline();

		bool IsInitialized();

		bool ProcessInvoice(InvoiceInfo fpxx, bool isFailed, bool isCanceled = false, bool isSplit = false);

		void PrintInvoice(InvoiceInfo fpxx, InvoiceType2 fplx);

		string GetLastError();

		void ShowMessage(string billingDate);

		bool CanCancel(InvoiceInfo fpxxFfje);

		/// <summary>
		/// updateFPCXFlag defaults to true when omitted, unlike the other optional flags here,
		/// which default to false.
		/// </summary>
		void MarkInvoice(InvoiceInfo fpxxFfje, bool realClose, bool updateFPCXFlag = true);

		bool IsUploadDue(DateTime p);

		void SetBillingDate(DateTime p);
	}
}
