using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Fwkp.BusinessObject;
using App.InvoiceServices;

namespace Alritec.Fwkp.Fptk.Form
{
	public partial class JDCInvoiceForm_new : DockForm
	{
		private System.ComponentModel.IContainer components;

		private XmlComponentLoader xmlComponentLoader;

		private ToolStripButton toolButton1;

		private ToolStripButton PrintButton;

		private ToolStripButton toolButton3;

		private ToolStripButton toolButton4;

		private ToolStripDropDownButton toolDropDown1;

		private ToolStripMenuItem AutoPrintMenuItem;

		private ToolStripMenuItem toolMenuItem2;

		private ToolStripButton toolButton5;

		private ToolStripButton toolButton6;

		private ToolStripDropDownButton toolDropDown2;

		private ToolStripMenuItem toolMenuItem3;

		private ToolStripMenuItem toolMenuItem4;

		private ToolStripMenuItem toolMenuItem5;

		private ToolStripButton toolButton7;

		private ToolStripDropDownButton toolDropDown3;

		private ToolStripMenuItem toolMenuItem6;

		private ToolStripMenuItem toolMenuItem7;

		private ToolStripMenuItem toolMenuItem8;

		private AlritecLBL FocusLabel;

		private AlritecLBL label2;

		private AlritecLBL label3;

		private AlritecLBL label4;

		private AlritecLBL label5;

		private AlritecLBL label6;

		private AlritecMultiCombox NameCombo;

		private AlritecMultiCombox CodeCombo;

		private AlritecMultiCombox MultiCombo3;

		private AlritecCMB comboBox1;

		private AlritecMultiCombox NumberCombo;

		private AlritecTXT InvoiceNoTextBox;

		private AlritecTXT DateBox;

		private AlritecTXT secondaryText;

		private AlritecTXT remarkText;

		private AlritecTXT textBox5;

		private AlritecTXT amountText;

		private AlritecTXT AmountBox;

		private AlritecCMB RateCombo;

		private AlritecTXT sellerAddressText;

		private AlritecTXT sellerBankText;

		private AlritecTXT sellerAccountText;

		private AlritecLBL SellerTaxIdLabel;

		private AlritecTXT sellerPhoneText;

		private AlritecLBL SellerNameLabel;

		private AlritecTXT TotalAmountBox;

		private AlritecLBL label9;

		private AlritecLBL label10;

		private AlritecTXT quantityText;

		private AlritecLBL label11;

		private AlritecTXT textBox14;

		private AlritecLBL TaxBureauCodeLabel;

		private AlritecLBL TaxBureauNameLabel;

		private AlritecLBL label14;

		private AlritecPNL centeredPanel;

		private AlritecLBL label15;

		private AlritecLBL label16;

		private ToolStrip toolStrip1;

		private AlritecPNL scrollPanel;

		private AlritecPIC pictureBox1;

		private AlritecLBL label17;

		private AlritecLBL label18;

		private AlritecLBL label19;

		private AlritecLBL label20;

		private AlritecLBL label21;

		private AlritecLBL label22;

		private log4net.ILog logger;

		private IInvoiceService invoiceService;

		private InvoiceInfo currentInvoice;

		private BusinessObject.Invoice currentInvoice2;

		private bool isListActive;

		internal int currentIndex;

		internal List<string[]> invoiceRows;

		private string invoiceCode2;

		private InvoiceHelper invoiceHelper;

		private bool initialized;

		private bool isAwaitingStart;

		private string invoiceCode;

		private string invoiceDate;

		private string projectDescriptionDetail;

		private string payeeName;

		private string payeeSuffix;

		public Point Mouse_Location;

		public bool Can_print;

		private string importFilePath;

		private ToolTip hintToolTip;

		private static Func<double, double> roundRate;

		private static Func<IGrouping<double, double>, double> groupSelector;

		[DllImport("termb.dll", CharSet = CharSet.Auto)]
		public static extern int CVR_InitComm(int Port);

		[DllImport("termb.dll", CharSet = CharSet.Auto)]
		public static extern int CVR_Authenticate();

		[DllImport("termb.dll", CharSet = CharSet.Auto)]
		public static extern int CVR_Read_Content(int Active);

		[DllImport("termb.dll", CharSet = CharSet.Auto)]
		public static extern int CVR_CloseComm();

		[DllImport("termb.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetPeopleIDCode(ref byte strTmp, ref int strLen);

		[DllImport("termb.dll", CharSet = CharSet.Ansi)]
		public static extern int GetPeopleName(ref byte strTmp, ref int strLen);

		[DllImport("DecodeXMLFIle.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int EncodeFile(byte[] InFile, byte[] key, byte[] OutFile, byte[] info);

		[DllImport("user32.dll")]
		public static extern IntPtr GetActiveWindow();

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(JDCInvoiceForm_new));
			xmlComponentLoader = new XmlComponentLoader();
			SuspendLayout();
			xmlComponentLoader.BackColor = Color.Transparent;
			xmlComponentLoader.Dock = DockStyle.Fill;
			xmlComponentLoader.Location = new Point(0, 0);
			xmlComponentLoader.Name = "XC";
			xmlComponentLoader.Size = new Size(964, 762);
			xmlComponentLoader.TabIndex = 0;
			xmlComponentLoader.XMLPath = LayoutPath;
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.ClientSize = new Size(964, 762);
			base.Controls.Add(xmlComponentLoader);
			base.Icon = (Icon)resources.GetObject("$this.Icon");
			this.MinimumSize = new Size(840, 540);
			base.Name = "JDCInvoiceForm_new";
			base.TabText = "¿Í·ÖÕË";
			Text = "¿Í·ÖÕË";
			ResumeLayout(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeControls()
		{
			InitializeComponent();
			toolButton1 = xmlComponentLoader.GetControlByName<ToolStripButton>("mTbbtnCancel");
			PrintButton = xmlComponentLoader.GetControlByName<ToolStripButton>("mTbbtnCancelInvalid");
			toolButton3 = xmlComponentLoader.GetControlByName<ToolStripButton>("mTbbtnDelete");
			toolButton4 = xmlComponentLoader.GetControlByName<ToolStripButton>("mTbbtnRefresh");
			toolDropDown1 = xmlComponentLoader.GetControlByName<ToolStripDropDownButton>("mTbbtnMixInvoice");
			AutoPrintMenuItem = xmlComponentLoader.GetControlByName<ToolStripMenuItem>("mMaddGoodsLine");
			toolMenuItem2 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>("mMaddRow");
			toolButton5 = xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(1368));
			toolButton6 = xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(20424));
			toolButton6.Visible = false;
			toolDropDown2 = xmlComponentLoader.GetControlByName<ToolStripDropDownButton>("mTbbtnMoreOperate");
			toolMenuItem3 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>("MenuExportInvoices");
			toolMenuItem4 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>("MenuImportInvoices");
			toolMenuItem5 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>("mMExport");
			toolButton7 = xmlComponentLoader.GetControlByName<ToolStripButton>(ResourceStrings.StringTable.GetString(20558));
			toolDropDown3 = xmlComponentLoader.GetControlByName<ToolStripDropDownButton>("mTbbtnPrint");
			toolMenuItem6 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>("mMpreview");
			toolMenuItem7 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>("mMprintSet");
			toolMenuItem8 = xmlComponentLoader.GetControlByName<ToolStripMenuItem>(ResourceStrings.StringTable.GetString(14934));
			FocusLabel = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(14960));
			label6 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(14980));
			label5 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(14998));
			label4 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(15072));
			label2 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(15016));
			label3 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(15034));
			SellerTaxIdLabel = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(20578));
			SellerNameLabel = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(20600));
			label9 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(20622));
			label10 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(20640));
			TaxBureauCodeLabel = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(15178));
			TaxBureauNameLabel = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(15160));
			NameCombo = xmlComponentLoader.GetControlByName<AlritecMultiCombox>("mCombinvoiceType");
			CodeCombo = xmlComponentLoader.GetControlByName<AlritecMultiCombox>("mCombinvoiceCode");
			MultiCombo3 = xmlComponentLoader.GetControlByName<AlritecMultiCombox>("mCombinvoiceNo");
			comboBox1 = xmlComponentLoader.GetControlByName<AlritecCMB>("mCombfplxdm");
			NumberCombo = xmlComponentLoader.GetControlByName<AlritecMultiCombox>("mCombCheckCode");
			amountText = xmlComponentLoader.GetControlByName<AlritecTXT>("mTXTNSRMC");
			InvoiceNoTextBox = xmlComponentLoader.GetControlByName<AlritecTXT>("mTxtNSRSBH");
			textBox5 = xmlComponentLoader.GetControlByName<AlritecTXT>("mTxtAddress");
			secondaryText = xmlComponentLoader.GetControlByName<AlritecTXT>("mTxtBank");
			remarkText = xmlComponentLoader.GetControlByName<AlritecTXT>("mTxtTel");
			DateBox = xmlComponentLoader.GetControlByName<AlritecTXT>("mTxtEmail");
			RateCombo = xmlComponentLoader.GetControlByName<AlritecCMB>(ResourceStrings.StringTable.GetString(15404));
			AmountBox = xmlComponentLoader.GetControlByName<AlritecTXT>(ResourceStrings.StringTable.GetString(20856));
			sellerAddressText = xmlComponentLoader.GetControlByName<AlritecTXT>(ResourceStrings.StringTable.GetString(20874));
			sellerBankText = xmlComponentLoader.GetControlByName<AlritecTXT>(ResourceStrings.StringTable.GetString(20888));
			sellerAccountText = xmlComponentLoader.GetControlByName<AlritecTXT>(ResourceStrings.StringTable.GetString(20906));
			sellerPhoneText = xmlComponentLoader.GetControlByName<AlritecTXT>(ResourceStrings.StringTable.GetString(20920));
			TotalAmountBox = xmlComponentLoader.GetControlByName<AlritecTXT>(ResourceStrings.StringTable.GetString(20934));
			quantityText = xmlComponentLoader.GetControlByName<AlritecTXT>(ResourceStrings.StringTable.GetString(20952));
			label11 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(15142));
			textBox14 = xmlComponentLoader.GetControlByName<AlritecTXT>(ResourceStrings.StringTable.GetString(20970));
			label14 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(20984));
			label16 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(20998));
			label15 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(21012));
			label22 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(21026));
			label20 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(21042));
			label21 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(21058));
			label19 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(21074));
			label18 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(21090));
			label17 = xmlComponentLoader.GetControlByName<AlritecLBL>(ResourceStrings.StringTable.GetString(21106));
			toolStrip1 = xmlComponentLoader.GetControlByName<ToolStrip>("toolStrip1");
			Alritec.Framework.Plugin.Core.Util.ControlStyleUtil.SetToolStripStyle(toolStrip1);
			scrollPanel = xmlComponentLoader.GetControlByName<AlritecPNL>("mPNLscrollProduct");
			centeredPanel = xmlComponentLoader.GetControlByName<AlritecPNL>("mPNLBill");
			pictureBox1 = xmlComponentLoader.GetControlByName<AlritecPIC>("picKEY");
			pictureBox1.Visible = false;
			pictureBox1.BackColor = Color.Transparent;
			pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
			centeredPanel.BackgroundImage = Alritec.Fwkp.Fptk.Properties.Resources.ImageResource16();
			centeredPanel.BackgroundImageLayout = ImageLayout.Zoom;
			scrollPanel.AutoScroll = true;
			scrollPanel.AutoScrollMinSize = new Size(964, 710);
			toolButton1.Margin = new Padding(20, 1, 0, 2);
		}

		public bool InitSuccess
		{
			get
			{
				return initialized;
			}
		}
	}
}
