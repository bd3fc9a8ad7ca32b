/*
 * Runs an unattended import loop on a Windows Forms dialog. A timer tick or the start button scans
 * the configured input folder for request text files, and a BackgroundWorker parses each file into
 * records and passes each record to the invoice form chosen by the invoice type. Results come back
 * through static fields that DoWork resets before each record and reads afterwards. They are
 * written either as lines of a text log or, for DZZZS_ZYFP, as one XML document per file. Red
 * DZZZS_ZYFP records are first checked against the blue invoice's remaining amount, either locally
 * or through an HTTPS query. Each run stops the timer, bSave is false while a run is active, and
 * the completion handler either restarts polling or closes the dialog after a cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using log4net;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Controls;
using Alritec.Framework.Plugin.Core.Https;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using Alritec.Fwkp.BusinessObject;
using App.Invoicing;
using App.InvoiceServices;

namespace Alritec.Fwkp.Fptk.Form
{
	public class AutoImport : BaseForm
	{
		#region 成员变量
		/// <summary>
		/// Routes to one of four form fields by fplx: ZYFP, PTFP and CPZYFP share the ZZS form,
		/// DZZZS_ZYFP and DZFP use djedzp, HYFP uses the HY form, and every other type falls to the JDC
		/// form. The setter casts with 'as', so a form whose class does not match the current fplx
		/// is stored as null, and InvoiceFormStart then issues nothing. No other code here assigns
		/// the four form fields, so this must be set before a run.
		/// </summary>
		public BaseForm FPTKForm
		{
			get
			{
				if (this.fplx == InvoiceType2.ZYFP || this.fplx == InvoiceType2.CPZYFP || this.fplx == InvoiceType2.PTFP)
				{
					return this.InvoiceForm_ZZS;
				}
				else if (this.fplx == InvoiceType2.DZZZS_ZYFP || this.fplx == InvoiceType2.DZFP)
				{
					return this.djedzp;
				}
				else if (this.fplx == InvoiceType2.HYFP)
				{
					return this.InvoiceForm_HY;
				}
				else
				{
					return this.InvoiceForm_JDC;
				}
			}
			set
			{
				if (this.fplx == InvoiceType2.ZYFP || this.fplx == InvoiceType2.CPZYFP || this.fplx == InvoiceType2.PTFP)
				{
					this.InvoiceForm_ZZS = value as InvoiceForm_ZZS;
				}
				else if (this.fplx == InvoiceType2.DZZZS_ZYFP || this.fplx == InvoiceType2.DZFP)
				{
					this.djedzp = value as InvoiceForm_DZ;
				}
				else if (this.fplx == InvoiceType2.HYFP)
				{
					this.InvoiceForm_HY = value as HYInvoiceForm;
				}
				else
				{
					this.InvoiceForm_JDC = value as JDCInvoiceForm_new;
				}
			}
		}
		/// <summary>
		/// Shown in the petitionMassage label by UpdateUiText; separate from curFpdm, which names
		/// the XML result file.
		/// </summary>
		public string CurFpdm
		{
			get { return currentFpdm; }
			set { currentFpdm = value; }
		}

		/// <summary>
		/// Shown in the justprocesingMassage label by UpdateUiText at the start of each record.
		/// </summary>
		public string CurFphm
		{
			get { return currentFphm; }
			set { currentFphm = value; }
		}
		#endregion

		#region 窗体构造函数
		/// <summary>
		/// Order matters here: InitializeControls must run before any control is touched, and
		/// LoadConfig must fill the folder and interval fields before they are checked below. sqslv
		/// and zyfplx are kept and passed to the file parsers for every file.
		/// </summary>
		public AutoImport(InvoiceType2 fplx, string sqslv, ZYFP_LX zyfplx)
		{
			ykdjs = new List<string> { };
			isCancelSubmit = false;
			bSave = true;
			logger = LogUtil.GetLogger<AutoImport>();
			taxCard = TaxCardFactory.CreateTaxCard();
			curFpdm = "";

			components = null;
			PZFPC_LX = zyfplx;
			this.fplx = fplx;
			InitializeControls();
			sqsl = sqslv;
			petitionmassage.Visible = false;
			LoadConfig(fplx);
			if (zyfplx == ZYFP_LX.ZYSLXJDC || fplx == InvoiceType2.DZZZS_ZYFP)
			{
				zyfpMode = ZYFP_LX.ZYSLXJDC;
			}
			//判断数据是否为空
			if (string.IsNullOrEmpty(inputDir) || string.IsNullOrEmpty(outputDir) || string.IsNullOrEmpty(backupDir) || this.interval == 0)
			{
				// Reached when any folder setting is empty or the interval is 0, which is also
				// what LoadConfig leaves when the interval text does not parse. The timer is not
				// enabled here, so the disabled start button keeps a run from starting.
				MessageManager.ShowMsgBox("INP-00526");
				this.btn_Start.Enabled = false;
				hasConfigError = true;
			}
			else if (!Directory.Exists(inputDir) || !Directory.Exists(outputDir) || !Directory.Exists(backupDir))
			{
				// All three folders are set, but at least one of them does not exist on disk.
				MessageManager.ShowMsgBox("INP-00473");
				this.btn_Start.Enabled = false;
				hasConfigError = true;
			}
			else
			{
				// The configured interval is in seconds, so a value of 30 gives a 30000 ms timer.
				// invoiceService and fpdjHelper are created only on this path, so a run depends on both
				// checks above having passed.
				tbControlRecord.Interval = this.interval * 1000;
				invoiceService = new InvoiceDataMapper();
				fpdjHelper = new FPDJHelper();
				hasConfigError = false;
			}
		}
		#endregion

		#region 界面事件
		/// <summary>
		/// While a run is active (bSave false), the button only requests cancellation, which DoWork
		/// checks after it finishes the current record. When idle, it releases the timer and the
		/// worker and closes the dialog with Cancel.
		/// </summary>
		private void btnQuit_Click(object sender, EventArgs e)
		{
			if (!bSave)
			{
				backgroundWorker.CancelAsync();
			}
			else
			{
				tbControlRecord.Dispose();
				backgroundWorker.Dispose();
				DialogResult = DialogResult.Cancel;
			}

		}

		/// <summary>
		/// Disables start so the button cannot queue a second run; after this, later runs come from
		/// the timer.
		/// </summary>
		private void btn_Start_Click(object sender, EventArgs e)
		{
			btn_Start.Enabled = false;
			btnCancel.Enabled = true;
			ftp();
		}


		/// <summary>
		/// Polls once. The timer is stopped first so no tick fires while a run is prepared or in
		/// progress, and the configuration is read again so edited folders apply on the next poll.
		/// With no matching file, the timer is re-enabled for the next tick; with files, it stays
		/// off until the completion handler turns it back on. If the worker is still busy,
		/// RunWorkerAsync throws InvalidOperationException, which the catch only logs.
		/// </summary>
		private void ftp()
		{
			try
			{
				tbControlRecord.Stop();
				isCancelSubmit = false;
				LoadConfig(fplx);
				// Only names that begin with the request prefix and end in .txt match; DoWork
				// relies on the four-character extension when it derives the output names.
				ykdjs = FileUtil.SearchDirectory(inputDir, "发票请求*.txt");
				//处理的代码
				if (ykdjs.Count == 0)
				{
					petitionmassage.Visible = true;
					tbControlRecord.Enabled = true;
					return;
				}
				else
				{
					// Switches from the idle panel to the progress panel and sets the bar to 1 of
					// a 1-to-10 range, the same range ResetProgress restores for each record.
					pnDetails.Visible = false;
					Petionfp.Visible = true;
					petitionmassage.Visible = false;
					progress.Minimum = 1;
					progress.Maximum = 10;
					progress.Value = 1;
					// bSave false tells the quit button and FormClosing that a run is active,
					// until the completion handler sets it back.
					bSave = false;
					stopRequested = false;
					backgroundWorker.RunWorkerAsync();
				}
			}
			catch (Exception ex)
			{
				this.logger.Error(ex);
			}
		}

		/// <summary>
		/// Each tick is one poll; ftp stops the timer as soon as it starts.
		/// </summary>
		private void timerRecord_Tick(object sender, EventArgs e)
		{
			ftp();
		}
		#endregion
		#region 后台任务更新界面，读取csv文件，插入发票明细
		/// <summary>
		/// Runs on the worker thread and handles the files from the last poll in order. For each
		/// file it opens the output target, parses the records, issues each record whose Djh was
		/// not already issued, writes the result, and then moves the request file to backup.
		/// Cancellation and stopRequested are checked only after a record finishes, so a cancel
		/// waits for the current record and its delays. Files after the current one stay in the
		/// input folder.
		/// </summary>
		void DoWork(object sender, DoWorkEventArgs e)
		{
			string xmlfile;
			int length;
			string newfile;
			List<string> ykdj;
			XmlDeclaration xmldecl;
			FileStream fs1;
			List<DeclarationRecord> djfps;
            int i;
			DeclarationRecord djfp;
            string redcheck = "";
			XmlNode root;
			XmlElement fpdmE, yshjE, jeE, seE, hjjesE, hjseE, zhsE, bzE, fpztE;
            DateTime dt;
			XmlElement fplxE, fplxsmE;
            foreach (string fileEntry in ykdjs)
            {
                // Keeps only the part after the last backslash, the bare file name.
                filename = fileEntry.Substring(fileEntry.LastIndexOf('\\') + 1);
                newfile = Path.Combine(backupDir, filename);

                // Example: for 发票请求01.txt, dropping the last 4 characters removes .txt. That gives
                // the log name 发票请求01.xml and the XML result name 发票请求01-Petition, which is saved
                // without an extension.
                length = filename.Length;
                xmlfile = filename.Substring(0, length - 4) + ".xml";
                curFpdm = filename.Substring(0, length - 4) + "-Petition";
                // Djh values already issued for this file name. A record whose Djh is in this list
                // is reported as a repeat and not issued again. Issued records are added below, so
                // a Djh that appears again later in the same file is also caught.
                ykdj = fpdjHelper.QueryYkdj(filename);
                // DZZZS_ZYFP results go into one XML document per file, with an INVOICE_CANCEL
                // root. xmlDocument and xmlRoot are static, so closeWriter and the completion
                // handler can add to and save the same document.
                if (fplx == InvoiceType2.DZZZS_ZYFP)
                {
                    xmlDocument = new XmlDocument();
                    xmldecl = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
                    xmlDocument.AppendChild(xmldecl);
                    xmlRoot = xmlDocument.CreateElement("INVOICE_CANCEL");
                    xmlDocument.AppendChild(xmlRoot);
                }
                else
                {
                    // Other types append lines to a text log. FileMode.Append means a later run
                    // for the same file name adds to the existing log instead of replacing it.
                    fs1 = new FileStream(Path.Combine(outputDir, xmlfile), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    writer = new StreamWriter(fs1, ToolUtil.GetEncoding());
                }

                djfps = parseDjFile(fileEntry);
                // success is static, and the loop stops as soon as it is false, leaving the
                // remaining records of the file unprocessed. The file is still moved to backup
                // afterwards.
                success = true;
                for (i = 0; i < djfps.Count && success; i++)
                {
                    // The result fields are static and shared with the code that issues the
                    // invoice. Clearing them here keeps one record's values out of the next
                    // record's output. resultStatus starts at "0", which SYRes reads as issued for
                    // DZZZS_ZYFP.
                    invoiceCode = "";
                    invoiceNumber = "";
                    buyerName = "";
                    issueDate = "";
                    amount = "";
                    taxAmount = "";
                    remark = "";
                    redReason = "";
                    resultStatus = "0";
                    resultDetail = "";
                    djfp = djfps[i];
                    currentDjh = djfp.Djh;
                    // Progress 0 shows the new Djh in the labels and resets the bar.
                    backgroundWorker.ReportProgress(0, null);
                    // flag is true only when an issue was attempted; only then does the loop take
                    // the long pause before the next record.
                    bool flag = false;
                    //是否执行发票开具代码――开始
                    if (ykdj.Contains(currentDjh))
                    {
                        flag = false;
                        resultMessage = String.Format("[{0}]为[{1}]创建[{2}]%20-%20[{3}]%23", TaxCardInstance.TaxClock.ToString("yyyyMMdd HH:mm:ss"),
                                                       currentDjh, 0, "发票开具失败，请检查是否重复操作开具发票。失败原因：");
                        resultStatus = "重复开具发票";
                        resultDetail = "发票开具失败，请检查是否重复操作开具发票。失败原因：";
                        // Progress 15 adds 10 to a bar that runs from 1 to 10, so the bar fills at
                        // once.
                        backgroundWorker.ReportProgress(15, null);
                    }
                    else
                    {
                        // Red DZZZS_ZYFP records are checked against their blue invoice first. A
                        // non-empty message from CheckDZRed blocks issuing, becomes the record's
                        // result, and carries the same status as a repeat.
                        if (fplx == InvoiceType2.DZZZS_ZYFP && djfp.Fpxx.isRed)
                        {
                            redcheck = this.CheckDZRed(djfp);
                            if (redcheck != "")
                            {
                                flag = false;
                                resultMessage = string.Format("[{0}]为[{1}]创建[{2}]%20-%20[{3}]%23", TaxCardInstance.TaxClock.ToString("yyyyMMdd HH:mm:ss"),
                                                               currentDjh, 0, redcheck);
                                resultStatus = "重复开具发票";
                                resultDetail = redcheck;
                                backgroundWorker.ReportProgress(15, null);
                            }
                            else
                            {
                                InvoiceFormStart(djfp);
                                // SYRes decides from the result fields whether this Djh counts as
                                // issued and so is blocked if it appears again in this file.
                                if (SYRes())
                                {
                                    ykdj.Add(currentDjh);
                                }
                                flag = true;
                            }
                        }
                        else
                        {
                            //开具发票代码调用开始
                            InvoiceFormStart(djfp);
                            if (SYRes())
                            {
                                ykdj.Add(currentDjh);
                            }
                            flag = true;
                        }
                    }

                    // Each record becomes one GROUP_SENDSTATUS group with eleven child elements.
                    // An empty value leaves its element present but empty, so every group has the
                    // same shape.
                    if (fplx == InvoiceType2.DZZZS_ZYFP)
                    {
                        root = xmlDocument.CreateElement("GROUP_SENDSTATUS");
                        xmlRoot.AppendChild(root);

                        fpdmE = xmlDocument.CreateElement("SENDSTATUS_FPDM");
                        if (currentDjh != null && currentDjh != "")
                        {
                            fpdmE.InnerText = currentDjh;
                        }
                        root.AppendChild(fpdmE);

                        yshjE = xmlDocument.CreateElement("SENDSTATUS_FPHM");
                        if (invoiceCode != null && invoiceCode != "")
                        {
                            yshjE.InnerText = invoiceCode;
                        }
                        root.AppendChild(yshjE);

                        jeE = xmlDocument.CreateElement("SENDSTATUS_FPJQ");
                        if (invoiceNumber != null && invoiceNumber != "")
                        {
                            jeE.InnerText = invoiceNumber;
                        }
                        root.AppendChild(jeE);

                        seE = xmlDocument.CreateElement("REPEAT_NO");
                        if (buyerName != null && buyerName != "")
                        {
                            seE.InnerText = buyerName;
                        }
                        root.AppendChild(seE);

                        hjjesE = xmlDocument.CreateElement("RETURN_TIME");
                        if (issueDate != "" && issueDate != null)
                        {
                            // Convert.ToDateTime parses with the current culture and throws on
                            // text it cannot read; the date is then rewritten in the compact
                            // yyyyMMddHHmmss pattern.
                            dt = Convert.ToDateTime(issueDate);
                            issueDate = string.Format("{0:yyyyMMddHHmmss}", dt);
                            hjjesE.InnerText = issueDate;
                        }
                        root.AppendChild(hjjesE);

                        hjseE = xmlDocument.CreateElement("SENDSTATUS_YJQ");
                        if (amount != null && amount != "")
                        {
                            hjseE.InnerText = amount;
                        }
                        root.AppendChild(hjseE);

                        zhsE = xmlDocument.CreateElement("SENDSTATUS_KJSJ");
                        if (taxAmount != null && taxAmount != "")
                        {
                            zhsE.InnerText = taxAmount;
                        }
                        root.AppendChild(zhsE);

                        bzE = xmlDocument.CreateElement("SENDSTATUS_DYSJ");
                        if (remark != null && remark != "")
                        {
                            bzE.InnerText = remark;
                        }
                        root.AppendChild(bzE);

                        fpztE = xmlDocument.CreateElement("SENDSTATUS_FPZT");
                        if (redReason != null && redReason != "")
                        {
                            fpztE.InnerText = redReason;
                        }
                        root.AppendChild(fpztE);

                        fplxE = xmlDocument.CreateElement("SENDSTATUS_FPLX");
                        // The status and message elements are written without the empty check; the
                        // status stays "0" unless it was changed for this record.
                        fplxE.InnerText = resultStatus;
                        root.AppendChild(fplxE);

                        fplxsmE = xmlDocument.CreateElement("SENDSTATUS_FPLXSM");
                        fplxsmE.InnerText = resultMessage;
                        root.AppendChild(fplxsmE);
                    }
                    else
                    {
                        // The text log gets one line per record: the formatted resultMessage.
                        writer.WriteLine(resultMessage);
                    }
                    Thread.Sleep(500);

                    // stopRequested ends the run without setting isCancelSubmit, so the completion
                    // handler treats it as a normal finish and re-enables the timer.
                    if (stopRequested)
                    {
                        closeWriter(fileEntry, newfile);
                        return;
                    }

                    // A cancel request closes out this file through closeWriter and moves it to
                    // backup. It also sets isCancelSubmit, so the completion handler shows the
                    // cancel notice and closes the dialog instead of polling again.
                    if (backgroundWorker.CancellationPending)
                    {
                        closeWriter(fileEntry, newfile);
                        isCancelSubmit = true;

                        e.Cancel = true;
                        return;
                    }

                    // After each attempted issue, except for the file's last record, the loop
                    // waits ten more seconds. Skipped repeats and failed red checks do not wait.
                    if (flag && i != djfps.Count - 1)
                    {
                        Thread.Sleep(10000);
                    }

                    Thread.Sleep(500);
                }

                // The XML result is saved only after all of the file's records are done; the text
                // log is closed at the same point.
                if (fplx == InvoiceType2.DZZZS_ZYFP)
                {
                    xmlDocument.Save(outputDir + @"/" + curFpdm);
                }
                else
                {
                    writer.Close();
                    writer.Dispose();
                }

                // Copy with overwrite followed by Delete moves the request file, replacing any
                // backup with the same name. Removing it from the input folder keeps the next poll
                // from picking it up again.
                File.Copy(fileEntry, newfile, true);
                File.Delete(fileEntry);
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Returns an empty string when the red record may be issued; otherwise returns the message
        /// to report. The blue invoice's code and number come from the record. When the number
        /// parses, the local store is queried and the result is kept in the static blueFpxx,
        /// cleared first so that no earlier record's invoice stands for this one. A local match is
        /// checked by CheckRed; with no match, QueryBlueInvoiceBalance asks the remote service.
        /// </summary>
        public string CheckDZRed(DeclarationRecord dj)
        {
            InvoiceInfo curFpxx = dj.Fpxx;
            string curfpdm = curFpxx.blueFpdm;
            string curfphm = curFpxx.blueFphm;
            string retVal = "";
            int fphm = 0;
            IInvoiceService mapper;
            blueFpxx = null;
            if (Int32.TryParse(curfphm, out fphm))
            {
                mapper = new InvoiceDataMapper();
                blueFpxx = mapper.QueryInvoice(fplx, curfpdm, fphm);
            }
            else 
            {
                retVal = "蓝字发票号码格式不正确";
                return retVal;
            }
            string blueRet;
            if (blueFpxx != null)
            {
                blueRet = CheckRed(curFpxx.je);
                if (blueRet != "")
                {
                    retVal = string.Format("{0}", blueRet);
                }

            }
            else if (retVal == "")
            {
                blueRet = QueryBlueInvoiceBalance(curfpdm, curfphm, curFpxx.je);
                if (blueRet != "")
                {
                    retVal = string.Format("{0}", blueRet);
                }
            }
            return retVal;
        }


        /// <summary>
        /// Queries remotely only for CPZYFP and DZZZS_ZYFP on a tax card whose QYLX.ISTDQY is
        /// false; every other case returns an empty string, which lets the red invoice proceed. The
        /// request is a fixed XML message sent as fpcx. It carries the seller's tax code, the card's
        /// Machine value, the machine code, the blue code and number, and a flag that depends on
        /// the type.
        /// </summary>
        private string QueryBlueInvoiceBalance(string blueFpdm, string blueFphm, string curje)
        {
            string retVal = "";
            if ((fplx == InvoiceType2.CPZYFP || fplx == InvoiceType2.DZZZS_ZYFP)
                && !taxCard.QYLX.ISTDQY)
            {
                string res = "";
                // The blue number is sent as its parsed integer value.
                int blueNumber = int.Parse(blueFphm);
                InvoiceDataMapper mapper = new InvoiceDataMapper();
                string taxCode = mapper.GetTaxCode();
                string req = new StringBuilder().Append("<REQUEST_COMMON_BLUE_NUM class=\"REQUEST_COMMON_BLUE_NUM\">")
                        .Append("<TAXATION class=\"TAXATION\">")
                        .Append(taxCode)
                        .Append("</TAXATION>")
                        .Append("<SKPH class=\"SKPH\">")
                        .Append(this.taxCard.Machine)
                        .Append("</SKPH>")
                        .Append("<FPDM class=\"FPDM\">")
                        .Append(mapper.GetMachineCode())
                        .Append("</FPDM>")
                        .Append("<FPZL class=\"FPZL\">").Append(blueFpdm).Append("</FPZL>")
                        .Append("<FPHM_CD class=\"FPHM_CD\">")
                        .Append(string.Format("<FPHM class=\"FPHM\">{0}</FPHM>", blueNumber)).Append("</FPHM_CD>")
                        .Append("<PRINT_YMSM_FLAG class=\"PRINT_YMSM_FLAG\">")
                        .Append((fplx == InvoiceType2.CPZYFP ? "00" : "02"))
                        .Append("</PRINT_YMSM_FLAG>")
                                    .Append("</REQUEST_COMMON_BLUE_NUM>").ToString();
                // SendMsg returns 0 on success and fills res with the response XML; any other
                // return is reported as a failed blue-invoice query.
                int retValue = HttpsSender.SendMsg("fpcx", req, ref res);
                //使用0代表调用成功
                if (retValue == 0)
                {
                    XmlDocument response = new XmlDocument();
                    response.LoadXml(res);

                    // The response must have a COMMON_RETURN root with OP_AMT and OP_RESULT
                    // children. OP_RESULT 0 means success, and an empty OP_AMT then leaves the red
                    // amount unchecked.
                    XmlNode rmsg = response.SelectSingleNode("COMMON_RETURN");
                    string amt = rmsg.SelectSingleNode("OP_AMT").InnerText;
                    string warning = rmsg.SelectSingleNode("OP_RESULT").InnerText;
                    if (warning.Trim().Equals("0"))
                    {
                        if (amt.Trim().Equals(""))
                        {
                            return retVal;
                        }
                        else
                        {
                            decimal resultAmt;
                            decimal.TryParse(amt, out resultAmt);
                            decimal curJe;
                            decimal.TryParse(curje, out curJe);

                            // The red amount is compared by absolute value, since red amounts can
                            // be negative. Example: OP_AMT 100.00 against je -150.00 gives 100 <
                            // 150 and is refused, while je -80.00 passes. An OP_AMT that does not
                            // parse reads as 0 and is refused as no longer reversible.
                            if (resultAmt <= 0)
                            {
                                retVal = "该发票已经不可进行冲红操作";
                            }
                            else if (resultAmt.CompareTo(Math.Abs(curJe)) < 0)
                            {
                                retVal = string.Format("发票行金额合计({0}元)大于发票余额({1}元)", decimal.Negate(resultAmt).ToString("#,0.00"), curJe.ToString("#,0.00"));
                            }
                        }
                    }
                    else 
                    {
                        retVal = "查询蓝字发票失败";
                    }

                 }
                else 
                {
                      retVal = "查询蓝字发票失败";
                }
            }
            return retVal;
        }

        /// <summary>
        /// Checks the locally stored blue invoice in blueFpxx against the red amount curje and
        /// returns an empty string when the red invoice is allowed. The first chain refuses a
        /// negative blue amount, a voided invoice, or a blue amount below the red amount's absolute
        /// value. The later block recomputes the remaining amount; when that check fails, its
        /// message replaces any earlier one, and when it passes, the earlier message stands.
        /// </summary>
        private string CheckRed(string curje)
        {
            string retVal = "";
            if (decimal.Parse(blueFpxx.je).CompareTo(decimal.Parse("0")) < 0)
            {
                retVal = "该发票金额过小，不符合开具发票请单条件";
            }
            else if (blueFpxx.zfbz)
            {
                retVal = "已经作废的发票";
            }
                    else if (decimal.Parse(blueFpxx.je).CompareTo(Math.Abs(decimal.Parse(curje))) < 0)
                    {
                        retVal = string.Format("发票行金额合计({0}元)大于发票余额({1}元)", decimal.Negate(decimal.Parse(blueFpxx.je)).ToString("#,0.00"), decimal.Parse(curje).ToString("#,0.00"));
                    }
            decimal resCurJe;
            decimal.TryParse(curje, out resCurJe);
            decimal realCurJe = Math.Abs(resCurJe);
            decimal blueJE, blue;
            // The remaining amount is the blue je plus the value invoiceService.CalculateTax returns for
            // the same invoice. Example: je 1000.00 with CalculateTax returning -300.00 gives
            // 700.00, so red je -800.00 (800 > 700) is refused and -500.00 passes. A sum of 0 or
            // less refuses any amount.
            if (blueFpxx.je != "" && decimal.Parse(blueFpxx.je).CompareTo(decimal.Parse("0")) >= 0
                && decimal.TryParse(blueFpxx.je, out blueJE))
            {
                decimal la = invoiceService.CalculateTax(blueFpxx.fpdm, blueFpxx.fphm);
                blue = decimal.Add(blueJE, la);
                if (blue <= 0 || realCurJe.CompareTo(Math.Abs(blue)) > 0)
                {
                    retVal = string.Format("发票行金额合计({0}元)大于发票余额({1}元)", decimal.Negate(blue).ToString("#,0.00"), resCurJe.ToString());
                }
            }
            return retVal;
        }

        /// <summary>
        /// Ends the current file when a run is cancelled mid-file. The text log gets a cancellation
        /// line and is closed, or the XML document gets an error group and is saved. The request
        /// file is then moved to backup like a finished one.
        /// </summary>
        private void closeWriter(string origFile, string backupFile)
        {
            if (fplx != InvoiceType2.DZZZS_ZYFP)
            {
                writer.WriteLine("任务已取消，导入发票明细文件失败！");
                writer.Close();
                writer.Dispose();
            }
            else
            {
                createErrorXml();
            }

            File.Copy(origFile, backupFile, true);
            File.Delete(origFile);
        }

        /// <summary>
        /// Appends one group in the same element order as the per-record groups, with every field
        /// empty except the status and the cancellation message. It then saves to the same path
        /// DoWork uses for this file.
        /// </summary>
        private void createErrorXml()
        {
            XmlNode rootErrorE = xmlDocument.CreateElement("GROUP_SENDSTATUS");
            xmlRoot.AppendChild(rootErrorE);
            XmlElement fpdmE = xmlDocument.CreateElement("SENDSTATUS_FPDM");
            rootErrorE.AppendChild(fpdmE);
            XmlElement fphmE = xmlDocument.CreateElement("SENDSTATUS_FPHM");
            rootErrorE.AppendChild(fphmE);
            XmlElement fpjqE = xmlDocument.CreateElement("SENDSTATUS_FPJQ");
            rootErrorE.AppendChild(fpjqE);
            XmlElement repeatE = xmlDocument.CreateElement("REPEAT_NO");
            rootErrorE.AppendChild(repeatE);
            XmlElement returnTimeE = xmlDocument.CreateElement("RETURN_TIME");
            rootErrorE.AppendChild(returnTimeE);
            XmlElement yjqE = xmlDocument.CreateElement("SENDSTATUS_YJQ");
            rootErrorE.AppendChild(yjqE);
            XmlElement kjsjE = xmlDocument.CreateElement("SENDSTATUS_KJSJ");
            rootErrorE.AppendChild(kjsjE);
            XmlElement dysjE = xmlDocument.CreateElement("SENDSTATUS_DYSJ");
            rootErrorE.AppendChild(dysjE);
            XmlElement fpztE = xmlDocument.CreateElement("SENDSTATUS_FPZT");
            rootErrorE.AppendChild(fpztE);
            XmlElement fplxE = xmlDocument.CreateElement("SENDSTATUS_FPLX");
            fplxE.InnerText = "重复开具发票";
            rootErrorE.AppendChild(fplxE);
            XmlElement fplxsmE = xmlDocument.CreateElement("SENDSTATUS_FPLXSM");
            fplxsmE.InnerText = "任务已取消，导入发票明细文件失败！";
            rootErrorE.AppendChild(fplxsmE);
            xmlDocument.Save(outputDir + @"/" + curFpdm);
        }

        /// <summary>
        /// Decides whether the record just processed counts as issued. For DZZZS_ZYFP, that means
        /// resultStatus is still the "0" DoWork set before the record. For other types, it looks
        /// for the marker text in resultMessage and needs a ']' at offset ind + 6. It returns false
        /// when the marker is missing or the message is too short.
        /// </summary>
        private bool SYRes()
        {
            if (fplx == InvoiceType2.DZZZS_ZYFP)
            {
                if (resultStatus == "0")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                int ind = resultMessage.IndexOf("包含错误信息");
                if (ind > -1 && ind + 6 < resultMessage.Length)
                {
                    string xx = resultMessage.Substring(ind + 6, 1);
                    if (xx == "]")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Issues one record on the worker thread through the form for fplx. The record is loaded
        /// into the form, and progress 2 with the record lets the UI thread show its details. The
        /// form's AutoImport method is then called with this dialog and the record, and five
        /// progress-7 reports advance the bar. Red DZZZS_ZYFP records are loaded with the red flag
        /// set. When the form for fplx is null, nothing is issued; the one-second sleep runs in
        /// every case.
        /// </summary>
        private void InvoiceFormStart(DeclarationRecord djfp)
        {
            if ((fplx == InvoiceType2.ZYFP || fplx == InvoiceType2.CPZYFP || fplx == InvoiceType2.PTFP) && InvoiceForm_ZZS != null)
            {
                bool set = InvoiceForm_ZZS.SaveInvoice(djfp);
                backgroundWorker.ReportProgress(2, djfp);
                InvoiceForm_ZZS.AutoImportZpfp(this, djfp);
                for (int iData = 0; iData < 5; iData++)
                {
                    backgroundWorker.ReportProgress(7, null);
                }
            }
            else if ((fplx == InvoiceType2.DZZZS_ZYFP || fplx == InvoiceType2.DZFP) && djedzp != null)
            {
                bool set = false;
                if (djfp.Fpxx.isRed)
                {
                    set = djedzp.ApplyDjfp(djfp, true);
                }
                else
                {
                    set = djedzp.ApplyDjfp(djfp, false);
                }
                backgroundWorker.ReportProgress(2, djfp);
                djedzp.AutoImportDzfp(this, djfp);
                for (int iData = 0; iData < 5; iData++)
                {
                    backgroundWorker.ReportProgress(7, null);
                }
            }
            else if (fplx == InvoiceType2.HYFP && InvoiceForm_HY != null)
            {
                bool set = InvoiceForm_HY.LoadDjfpIntoInvoice(djfp);
                backgroundWorker.ReportProgress(2, djfp);
                InvoiceForm_HY.AutoImporthyfp(this, djfp);
                for (int iData = 0; iData < 5; iData++)
                {
                    backgroundWorker.ReportProgress(7, null);
                }
            }
            else if (fplx == InvoiceType2.JDCFP && InvoiceForm_JDC != null)
            {
                bool set = InvoiceForm_JDC.ApplyDjfpToInvoice(djfp);
                backgroundWorker.ReportProgress(2, djfp);
                InvoiceForm_JDC.AutoImportjdcfp(this, djfp);
                for (int iData = 0; iData < 5; iData++)
                {
                    backgroundWorker.ReportProgress(7, null);
                }
            }
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Runs on the UI thread and reads the percentage as a command. 0 refreshes the labels and
        /// resets the bar. 1 to 4 add that many steps and, when a record is attached, refresh a
        /// form. 5 or more add the value minus 5. Example: after a reset to 1, one report of 2
        /// gives 3, and five reports of 7 add 2 each but stop at the maximum of 10.
        /// </summary>
        void myWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int progress = e.ProgressPercentage;
            if (progress == 0)
            {
                UpdateUiText();
                ResetProgress();
            }
            else if (progress < 5)
            {
                incProgressBar(progress);
                DeclarationRecord djfp = e.UserState as DeclarationRecord;
                if (djfp != null)
                {
                    // The first non-null form field is used, whatever fplx is.
                    if (InvoiceForm_ZZS != null)
                    {
                        InvoiceForm_ZZS.LoadDjfpDetails(djfp);
                    }
                    else if (djedzp != null)
                    {
                        djedzp.LoadImportedDjfp(djfp);
                    }
                    else if (InvoiceForm_HY != null)
                    {
                        InvoiceForm_HY.RefreshAfterImport(djfp);
                    }
                    else if (InvoiceForm_JDC != null)
                    {
                        InvoiceForm_JDC.RefreshImportState(djfp);
                    }
                }

            }
            else
            {
                incProgressBar(progress - 5);
            }
        }


        /// <summary>
        /// Runs on the UI thread after DoWork returns. After a cancel, it stops polling, shows the
        /// notice with the last file name, closes the log or saves the XML result again, and closes
        /// the dialog through ReturnForm. Otherwise, it shows the idle panel and restarts the timer
        /// for the next poll. bSave is set last, so quit and close behave normally again.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.logger.Error(e.Error);
                if (fplx != InvoiceType2.DZZZS_ZYFP && writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
            }
            if (isCancelSubmit)
            {
                tbControlRecord.Enabled = false;
                MessageBoxHelper.Show("任务已取消。请检查发票明细格式后重新导入" + filename, "提示", MessageBoxButtons.OK);
                
                if (fplx != InvoiceType2.DZZZS_ZYFP && writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
                if (fplx == InvoiceType2.DZZZS_ZYFP && xmlDocument != null)
                {
                    xmlDocument.Save(outputDir + @"/" + curFpdm);
                }

                ReturnForm();
            }
            else
            {
                DisPlayPetitionmassage();
                tbControlRecord.Enabled = true;
            }


            bSave = true;

        }

        /// <summary>
        /// Chooses the parser by fplx: ZYFP, PTFP and CPZYFP share one parser, DZZZS_ZYFP and DZFP
        /// take the electronic one, JDCFP its own, and HYFP or any type not
        /// listed goes to the HY parser. The full path of the request file is passed.
        /// </summary>
        private List<DeclarationRecord> parseDjFile(string filename)
        {
            string message = "";
            List<DeclarationRecord> djfps;
            if (fplx == InvoiceType2.ZYFP || fplx == InvoiceType2.CPZYFP || fplx == InvoiceType2.PTFP)
            {
                djfps = fpdjHelper.ParseDjFile(fplx, filename, out message, sqsl, PZFPC_LX);
            }
            else if (fplx == InvoiceType2.DZZZS_ZYFP || fplx == InvoiceType2.DZFP)
            {
                djfps = fpdjHelper.ParseDZDjFile(fplx, filename, out message, sqsl, PZFPC_LX);
            }
            else if (fplx == InvoiceType2.JDCFP)
            {
                djfps = fpdjHelper.ParseJDCDjFile(filename, out message, sqsl);
            }
            else
            {
                djfps = fpdjHelper.ParseHYDjFile(filename, out message, sqsl);
            }
            return djfps;
        }


        #endregion
        #region 成员函数
        /// <summary>
        /// 更新进度条
        /// </summary>
        /// <param name="prog"></param>
        private void incProgressBar(int prog)
        {
            // Calls from another thread are queued to the UI thread with BeginInvoke and return at
            // once. On the UI thread the bar advances, and Increment stops at Maximum.
            if (this.InvokeRequired)
            {
                Action<int> a = new Action<int>(incProgressBar);
                this.BeginInvoke(a, prog);
            }
            else
            {
                progress.Increment(prog);
            }
        }

        /// <summary>
        /// 回到未导入时界面
        /// </summary>
        private void DisPlayPetitionmassage()
        {
            // Invoke waits until the UI thread has switched back to the idle panel and the no-file
            // notice.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(DisPlayPetitionmassage));
            }
            else
            {
                Petionfp.Visible = false;
                pnDetails.Visible = true;
                petitionmassage.Visible = true;
            }
        }

        /// <summary>
        /// Restores the 1-to-10 range that ftp sets up, so each record starts from an empty bar.
        /// </summary>
        private void ResetProgress()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(ResetProgress));
            }
            else
            {
                progress.Value = 1;
                progress.Maximum = 10;
            }
        }

        /// <summary>
        /// 更新界面的信息
        /// </summary>
        private void UpdateUiText()
        {
            // Shows the current Djh, a label for fplx, CurFpdm, CurFphm and the file name. Refresh
            // repaints at once, and the 100 ms sleep then holds the UI thread briefly.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(UpdateUiText));
            }
            else
            {
                imFile.Text = currentDjh;
                if (fplx == InvoiceType2.ZYFP)
                {
                    nXSFPDM.Text = "增值税专用发票";
                }
                else if (fplx == InvoiceType2.CPZYFP)
                {
                    nXSFPDM.Text = "货物运输专用发票";
                }
                else if (fplx == InvoiceType2.DZZZS_ZYFP)
                {
                    nXSFPDM.Text = "电子增值税专用发票";
                }
                else if (fplx == InvoiceType2.HYFP)
                {
                    nXSFPDM.Text = "通用机打发票";
                }
                else if (fplx == InvoiceType2.JDCFP)
                {
                    nXSFPDM.Text = "机动车电子发票";
                }
                petitionMassage.Text = currentFpdm;
                justprocesingMassage.Text = currentFphm;
                filename_lable.Text = filename;
                this.Refresh();
                Thread.Sleep(100);
            }
        }
        #endregion
        #region 系统代码
        /// <summary>
        /// fplx is set only in the constructor, so FPTKForm can fill only one of the four form
        /// fields below.
        /// </summary>
        private ZYFP_LX PZFPC_LX;
        private Alritec.Fwkp.Fptk.Form.InvoiceForm_ZZS InvoiceForm_ZZS;
        private Alritec.Fwkp.Fptk.Form.InvoiceForm_DZ djedzp;
        private Alritec.Fwkp.Fptk.Form.HYInvoiceForm InvoiceForm_HY;
        private Alritec.Fwkp.Fptk.Form.JDCInvoiceForm_new InvoiceForm_JDC;

        private IInvoiceService invoiceService;
        private FPDJHelper fpdjHelper;
        private InvoiceType2 fplx;
        private int interval;
        private string inputDir;
        private string backupDir;
        private string outputDir;
        /// <summary>
        /// Full paths of the request files found by the last poll; DoWork walks this list.
        /// </summary>
        private List<string> ykdjs;
        /// <summary>
        /// Set by DoWork on a cancel request and read by the completion handler, which then closes
        /// the dialog instead of polling again.
        /// </summary>
        private bool isCancelSubmit;
        /// <summary>
        /// True while idle; false from RunWorkerAsync until the completion handler finishes.
        /// </summary>
        private bool bSave;
        /// <summary>
        /// Static, so the log writer for the current file can be reached by closeWriter and the
        /// completion handler.
        /// </summary>
        public static StreamWriter writer;
        private string currentDjh;
        private string filename;
        private string currentFpdm;
        private string currentFphm;
        private string sqsl;

        private log4net.ILog logger;

        /// <summary>
        /// These statics are shared by every AutoImport instance; DoWork resets and reads the
        /// result fields around each record.
        /// </summary>
        public static bool success = true;
        internal static bool stopRequested;
        internal static string resultMessage = "";
        internal static bool hasConfigError = false;
        /// <summary>
        /// Blue invoice from CheckDZRed's local query; CheckRed reads it.
        /// </summary>
        public static InvoiceInfo blueFpxx = null;
        internal ZYFP_LX zyfpMode;

        private TaxCard taxCard;
        /// <summary>
        /// Request file name stem plus -Petition; the name of the XML result file in outputDir.
        /// </summary>
        private string curFpdm;
        //向反回节点文件中准备写
        internal static XmlDocument xmlDocument;
        /// <summary>
        /// INVOICE_CANCEL root of the current XML result document; each record's group is appended
        /// here.
        /// </summary>
        internal static XmlElement xmlRoot;
        //Xml文件节点
        internal static string invoiceCode = "";
        internal static string invoiceNumber = "";
        internal static string buyerName = "";
        internal static string issueDate = "";
        internal static string amount = "";
        internal static string taxAmount = "";
        internal static string remark = "";
        internal static string redReason = "";
        /// <summary>
        /// "0" at the start of each record; any other value makes SYRes treat a DZZZS_ZYFP record
        /// as not issued.
        /// </summary>
        internal static string resultStatus = "0";
        internal static string resultDetail = "";

        private AlritecPNL pnDetails;
        private AlritecLBL lblCaption;
        private AlritecBTN btn_Start;
        private AlritecBTN btnCancel;
        private AlritecPNL Petionfp;
        private AlritecPRG progress;
        private AlritecLBL petitionmassage;
        private AlritecLBL nXSFPDM;
        private AlritecLBL petitionMassage;
        private AlritecLBL justprocesingMassage;
        private AlritecLBL filename_lable;
        private AlritecLBL imFile;
        private XmlComponentLoader xmlComponentLoader1;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        /// <summary>
        /// Poll timer. Its interval comes from configuration, and it runs only between runs.
        /// </summary>
        private System.Windows.Forms.Timer tbControlRecord;
        #endregion
        #region 自动dispose
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The poll timer was created in components, so disposing components here also disposes the
        /// timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// Fills the window with a single XmlComponentLoader whose controls come from the
        /// Fptk/AutoImportInvoice.xml layout. It wires the worker's work, progress and completion
        /// handlers and the timer's tick handler. The worker is set to report progress and accept
        /// cancellation, and DoWork uses both.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoImport));
            xmlComponentLoader1 = new Alritec.Framework.Plugin.Core.Controls.XmlComponentLoader();
            backgroundWorker = new System.ComponentModel.BackgroundWorker();
            tbControlRecord = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            // 
            // xmlComponentLoader1
            // 
            xmlComponentLoader1.BackColor = System.Drawing.Color.Transparent;
            xmlComponentLoader1.Dock = System.Windows.Forms.DockStyle.Fill;
            xmlComponentLoader1.Location = new System.Drawing.Point(0, 0);
            xmlComponentLoader1.Name = "xmlComponentLoader1";
            xmlComponentLoader1.Size = new System.Drawing.Size(423, 257);
            xmlComponentLoader1.TabIndex = 0;
            xmlComponentLoader1.XMLPath = "Fptk/AutoImportInvoice.xml";
            // 
            // backgroundWorker
            // 
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWork);
            backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(myWorkerProgressChanged);
            backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            // 
            // tbControlRecord
            // 
            tbControlRecord.Tick += new System.EventHandler(timerRecord_Tick);
            // 
            // AutoImport
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(423, 257);
            Controls.Add(xmlComponentLoader1);
            Cursor = System.Windows.Forms.Cursors.Default;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AutoImport";
            Text = "发票导入";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(AutoImport_FormClosing);
            ResumeLayout(false);

        }

        /// <summary>
        /// Looks up the named controls in the loaded layout, so each name must match a control in
        /// the layout file. The cancel button shares btnQuit_Click, so it cancels a run, or closes
        /// the dialog when idle.
        /// </summary>
        private void InitializeControls()
        {
            InitializeComponent();
            pnDetails = xmlComponentLoader1.GetControlByName<AlritecPNL>("pnDetails");
            Petionfp = xmlComponentLoader1.GetControlByName<AlritecPNL>("Petionfp");
            pnDetails.Visible = true;
            Petionfp.Visible = false;
            lblCaption = xmlComponentLoader1.GetControlByName<AlritecLBL>("lblCaption");
            petitionmassage = xmlComponentLoader1.GetControlByName<AlritecLBL>("petitionmassage");
            nXSFPDM = xmlComponentLoader1.GetControlByName<AlritecLBL>("nXSFPDM");
            petitionMassage = xmlComponentLoader1.GetControlByName<AlritecLBL>("petitionMassage");
            justprocesingMassage = xmlComponentLoader1.GetControlByName<AlritecLBL>("justprocesingMassage");
            filename_lable = xmlComponentLoader1.GetControlByName<AlritecLBL>("filename_lable");
            imFile = xmlComponentLoader1.GetControlByName<AlritecLBL>("imFile");
            btn_Start = xmlComponentLoader1.GetControlByName<AlritecBTN>("btn_Start");
            btnCancel = xmlComponentLoader1.GetControlByName<AlritecBTN>("btnCancel");
            progress = xmlComponentLoader1.GetControlByName<AlritecPRG>("progress");
            btn_Start.Click += new EventHandler(btn_Start_Click);
            btnCancel.Click += new EventHandler(btnQuit_Click);
            filename_lable.AutoEllipsis = true;
        }

        /// <summary>
        /// Reads the three folders and the interval from settings whose keys carry a prefix for
        /// each type group; ZYFP, PTFP and CPZYFP share the plain AutoImport keys. An interval that does
        /// not parse becomes 0, and a type not listed leaves all four fields as they were.
        /// </summary>
        private void LoadConfig(InvoiceType2 type)
        {
            string val;
            if (type == InvoiceType2.ZYFP || type == InvoiceType2.CPZYFP || type == InvoiceType2.PTFP)
            {
                inputDir = PropertyUtil.GetValue("AutoImport.inputDir");
                outputDir = PropertyUtil.GetValue("AutoImport.outputDir");
                backupDir = PropertyUtil.GetValue("AutoImport.backupDir");
                val = PropertyUtil.GetValue("AutoImport.Interval");
                Int32.TryParse(val, out interval);
            }
            else if (type == InvoiceType2.DZZZS_ZYFP || type == InvoiceType2.DZFP)
            {
                inputDir = PropertyUtil.GetValue("AutoImportDZ.inputDir");
                outputDir = PropertyUtil.GetValue("AutoImportDZ.outputDir");
                backupDir = PropertyUtil.GetValue("AutoImportDZ.backupDir");
                val = PropertyUtil.GetValue("AutoImportDZ.Interval");
                Int32.TryParse(val, out interval);
            }
            else if (type == InvoiceType2.HYFP)
            {
                inputDir = PropertyUtil.GetValue("AutoImportHY.inputDir");
                outputDir = PropertyUtil.GetValue("AutoImportHY.outputDir");
                backupDir = PropertyUtil.GetValue("AutoImportHY.backupDir");
                val = PropertyUtil.GetValue("AutoImportHY.Interval");
                Int32.TryParse(val, out interval);
            }
            else if (type == InvoiceType2.JDCFP)
            {
                inputDir = PropertyUtil.GetValue("AutoImportJDC.inputDir");
                outputDir = PropertyUtil.GetValue("AutoImportJDC.outputDir");
                backupDir = PropertyUtil.GetValue("AutoImportJDC.backupDir");
                val = PropertyUtil.GetValue("AutoImportJDC.Interval");
                Int32.TryParse(val, out interval);
            }
        }

        /// <summary>
        /// While a run is active, the close is refused and cancellation is requested; if DoWork
        /// sees the request, the completion handler closes the dialog through ReturnForm. When
        /// idle, the timer is stopped and the dialog closes.
        /// </summary>
        private void AutoImport_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!bSave)
            {
                backgroundWorker.CancelAsync();
                e.Cancel = true;
            }
            else
            {
                tbControlRecord.Stop();
                ReturnForm();
            }
        }

        /// <summary>
        /// Detaches the tick handler and disposes the timer so no further poll starts, disposes the
        /// worker, and sets DialogResult to Cancel, which closes a dialog shown modally.
        /// </summary>
        private void ReturnForm()
        {
            tbControlRecord.Tick -= new EventHandler(timerRecord_Tick);
            tbControlRecord.Dispose();
            backgroundWorker.Dispose();
            DialogResult = DialogResult.Cancel;
        }

        #endregion
    }
}
