/*
 * Hosts the login window's internal static one-line helpers. Each helper
 * casts its loosely typed object arguments to a concrete type and forwards them to a single
 * framework or application member. The helpers cover the shared static state in ClsTaxpayer and
 * ClsAddress, controls, timers and threads, text, encoding and Base64 conversion, message boxes,
 * process starts and a raw HTTP exchange. A value of the wrong type raises InvalidCastException,
 * and a null usually fails with NullReferenceException at the forwarded call. The HTTP helpers
 * work only in this order: create the request, configure it, write the body, close the request
 * stream, then fetch, read and close the response.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using log4net;
using DevComponents.DotNetBar.Controls;
using System.Diagnostics;

namespace misalia
{
    public partial class FrmLogin : Form
    {
        internal static bool ReturnTrue()
        {
            return true;
        }

        internal static bool ReturnFalse()
        {
            return false;
        }

        internal static object GetXmlElementValue(object adaptor, object path, object node)
        {
            return ((XmlControlAdaptor)adaptor).GetElementValue((string)path, (string)node);
        }

        /// <summary>
        /// Trim removes leading and trailing white space, so " 123 " becomes "123"; a null value
        /// passes the cast and then throws NullReferenceException.
        /// </summary>
        internal static object TrimString(object value)
        {
            return ((string)value).Trim();
        }

        /// <summary>
        /// ClsTaxpayer members are static, so a value set here or by the other ClsTaxpayer setters
        /// is seen by every later getter in the process, not only by this form.
        /// </summary>
        internal static void SetCertOrg(object value)
        {
            ClsTaxpayer.CertOrg = (string)value;
        }

        internal static object GetControlText(object control)
        {
            return ((Control)control).Text;
        }

        internal static int GetStringLength(object value)
        {
            return ((string)value).Length;
        }

        internal static object GetExceptionMessage(object exception)
        {
            return ((Exception)exception).Message;
        }

        internal static void LogError(object logger, object message)
        {
            ((ILog)logger).Error(message);
        }

        internal static void SetControlVisible(object control, bool visible)
        {
            ((Control)control).Visible = visible;
        }

        internal static void SetProgressRunning(object progress, bool running)
        {
            ((CircularProgress)progress).IsRunning = running;
        }

        /// <summary>
        /// WebBrowser accepts only a COM-visible script object; for any other object the setter
        /// throws ArgumentException.
        /// </summary>
        internal static void SetObjectForScripting(object browser, object scriptObject)
        {
            ((WebBrowser)browser).ObjectForScripting = scriptObject;
        }

        internal static void SetWebBrowserPara(object webControl, object browser)
        {
            ((WebControl)webControl).SetWebBrowserPara((WebBrowser)browser);
        }

        internal static void SetToolTip(object toolTip, object control, object caption)
        {
            ((ToolTip)toolTip).SetToolTip((Control)control, (string)caption);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread unless SynchronizingObject is
        /// set, so a handler added here must not touch controls directly; adding the same delegate
        /// twice makes it run twice per tick.
        /// </summary>
        internal static void AddTimerElapsed(object timer, object handler)
        {
            ((System.Timers.Timer)timer).Elapsed += (System.Timers.ElapsedEventHandler)handler;
        }

        /// <summary>
        /// A Thread can be started only once; a second Start on the same object throws
        /// ThreadStateException.
        /// </summary>
        internal static void StartThread(object thread)
        {
            ((System.Threading.Thread)thread).Start();
        }

        internal static void SelectControl(object control)
        {
            ((Control)control).Select();
        }

        internal static bool IsThreadAlive(object thread)
        {
            return ((System.Threading.Thread)thread).IsAlive;
        }

        /// <summary>
        /// Abort raises ThreadAbortException inside the target thread; checking IsThreadAlive first
        /// avoids acting on a thread that has already finished.
        /// </summary>
        internal static void AbortThread(object thread)
        {
            ((System.Threading.Thread)thread).Abort();
        }

        internal static object GetZip()
        {
            return ClsAddress.Zip;
        }

        internal static long GetZport()
        {
            return ClsAddress.Zport;
        }

        /// <summary>
        /// Concat calls ToString on each element and treats null elements as empty, so { "a", 1,
        /// null } gives "a1"; a null array throws ArgumentNullException.
        /// </summary>
        internal static object ConcatObjects(object values)
        {
            return string.Concat((object[])values);
        }

        /// <summary>
        /// Null operands count as empty strings, so ConcatTwo(null, "x") returns "x".
        /// </summary>
        internal static object ConcatTwo(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        internal static object GetUip()
        {
            return ClsAddress.Uip;
        }

        internal static long GetUport()
        {
            return ClsAddress.Uport;
        }

        internal static void SetActiveControl(object container, object control)
        {
            ((ContainerControl)container).ActiveControl = (Control)control;
        }

        internal static int GetTextLength(object textBox)
        {
            return ((TextBoxBase)textBox).TextLength;
        }

        /// <summary>
        /// With start set to GetTextLength's result and a length of 0, the caret moves after the
        /// last character, for example SelectText(box, 12, 0) for 12 characters, and ScrollToCaret
        /// then brings the end into view.
        /// </summary>
        internal static void SelectText(object textBox, int start, int length)
        {
            ((TextBoxBase)textBox).Select(start, length);
        }

        internal static void ScrollToCaret(object textBox)
        {
            ((TextBoxBase)textBox).ScrollToCaret();
        }

        /// <summary>
        /// Blocks until the user dismisses the box and returns the pressed button, such as
        /// DialogResult.Yes for MessageBoxButtons.YesNo.
        /// </summary>
        internal static DialogResult ShowMessage(object text, object caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show((string)text, (string)caption, buttons, icon);
        }

        internal static void CloseSecurity()
        {
            ClsSecurity.Close();
        }

        internal static void LogInfo(object logger, object message)
        {
            ((ILog)logger).Info(message);
        }

        internal static void DisposeComponent(object component)
        {
            ((Component)component).Dispose();
        }

        /// <summary>
        /// A form shown with Show is disposed when closed, while one shown with ShowDialog is only
        /// hidden and stays undisposed.
        /// </summary>
        internal static void CloseForm(object form)
        {
            ((Form)form).Close();
        }

        /// <summary>
        /// Application.Exit ends the message loops and closes open forms, raising their closing
        /// events, whereas ExitEnvironment ends the process at once with the given exit code.
        /// </summary>
        internal static void ExitApplication()
        {
            Application.Exit();
        }

        internal static void ExitEnvironment(int exitCode)
        {
            System.Environment.Exit(exitCode);
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive; a null value throws
        /// NullReferenceException, while a null other gives false.
        /// </summary>
        internal static bool StringEquals(object value, object other)
        {
            return ((string)value).Equals((string)other);
        }

        internal static object GetSh()
        {
            return ClsTaxpayer.Sh;
        }

        internal static object GetStrKPRDM()
        {
            return ClsTaxpayer.StrKPRDM;
        }

        /// <summary>
        /// The argument must really be a string[]; an object[] fails the cast even when every
        /// element is a string, which is what ConcatObjects handles.
        /// </summary>
        internal static object ConcatStrings(object values)
        {
            return string.Concat((string[])values);
        }

        internal static void HideControl(object control)
        {
            ((Control)control).Hide();
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes and returns its DialogResult, and the caller
        /// stays responsible for disposing the form.
        /// </summary>
        internal static DialogResult ShowFormDialog(object form)
        {
            return ((Form)form).ShowDialog();
        }

        internal static void StopTimer(object timer)
        {
            ((System.Timers.Timer)timer).Stop();
        }

        /// <summary>
        /// Setting Enabled to true is the same as Start and false the same as Stop; a tick already
        /// running on a pool thread can still finish afterwards.
        /// </summary>
        internal static void SetTimerEnabled(object timer, bool enabled)
        {
            ((System.Timers.Timer)timer).Enabled = enabled;
        }

        internal static void SetSh(object value)
        {
            ClsTaxpayer.Sh = (string)value;
        }

        internal static void SetPass(object value)
        {
            ClsTaxpayer.Pass = (string)value;
        }

        /// <summary>
        /// StartupPath is the folder of the running executable without a trailing separator, so a
        /// separator must be added before a file name.
        /// </summary>
        internal static object GetStartupPath()
        {
            return Application.StartupPath;
        }

        internal static object ReadIniValue(object ini, object section, object key)
        {
            return ((ClsIniUtil)ini).IniReadValue((string)section, (string)key);
        }

        internal static bool IsChecked(object checkBox)
        {
            return ((CheckBox)checkBox).Checked;
        }

        internal static object SetXmlElementValue(object adaptor, object path, object value)
        {
            return ((XmlControlAdaptor)adaptor).SetElementValue((string)path, (string)value);
        }

        internal static void WriteIniValue(object ini, object section, object key, object value)
        {
            ((ClsIniUtil)ini).writeDictStr((string)section, (string)key, (string)value);
        }

        /// <summary>
        /// Together with GetBytes and ToBase64 this turns text into Base64: "ab" becomes the bytes
        /// 0x61 0x62 and then "YWI="; FromBase64 and GetString reverse these steps.
        /// </summary>
        internal static object GetUtf8Encoding()
        {
            return Encoding.UTF8;
        }

        internal static object GetBytes(object encoding, object text)
        {
            return ((Encoding)encoding).GetBytes((string)text);
        }

        internal static object ToBase64(object bytes)
        {
            return Convert.ToBase64String((byte[])bytes);
        }

        /// <summary>
        /// DoEvents processes pending window messages before returning, so other handlers,
        /// including a second click on the same button, can run re-entrantly in the middle of the
        /// caller's work.
        /// </summary>
        internal static void DoEvents()
        {
            Application.DoEvents();
        }

        internal static void SetChecked(object checkBox, bool value)
        {
            ((CheckBox)checkBox).Checked = value;
        }

        internal static void SetControlText(object control, object text)
        {
            ((Control)control).Text = (string)text;
        }

        internal static object GetPass()
        {
            return ClsTaxpayer.Pass;
        }

        internal static void SetStrYHZH(object value)
        {
            ClsTaxpayer.StrYHZH = (string)value;
        }

        internal static void SetStrKPRDM(object value)
        {
            ClsTaxpayer.StrKPRDM = (string)value;
        }

        internal static void SetCapin(object value)
        {
            ClsTaxpayer.Capin = (string)value;
        }

        internal static object GetCapin()
        {
            return ClsTaxpayer.Capin;
        }

        internal static object GetProductVersion()
        {
            return Application.ProductVersion;
        }

        /// <summary>
        /// FromBase64String throws FormatException when the length or characters are not valid
        /// Base64, so "YWI" without its padding fails.
        /// </summary>
        internal static object FromBase64(object text)
        {
            return Convert.FromBase64String((string)text);
        }

        internal static object GetString(object encoding, object bytes)
        {
            return ((Encoding)encoding).GetString((byte[])bytes);
        }

        /// <summary>
        /// Every occurrence is replaced, so replacing "a" with "b" in "aaa" gives "bbb"; a null or
        /// empty oldValue throws.
        /// </summary>
        internal static object ReplaceString(object text, object oldValue, object newValue)
        {
            return ((string)text).Replace((string)oldValue, (string)newValue);
        }

        internal static object GetResUpdatePara(object value)
        {
            return ClsPackage.GetResUpdatePara(value);
        }

        internal static object GetResFilePara(object value)
        {
            return ClsPackage.GetResFilePara(value);
        }

        internal static object GetDocumentText(object browser)
        {
            return ((WebBrowser)browser).DocumentText;
        }

        internal static object GetResPara(object value)
        {
            return ClsPackage.GetResPara(value);
        }

        internal static object GetEnvelopInfo(object info)
        {
            return ((ClsInfoBase)info).EnvelopInfo;
        }

        internal static object GetResPackageInfo(object resPara)
        {
            return ((ClsResPara)resPara).PackageInfo;
        }

        internal static object GetResultCode(object result)
        {
            return ((ClsResult)result).Code;
        }

        internal static object GetResultData(object result)
        {
            return ((ClsResult)result).Data;
        }

        internal static object GetResultMessage(object result)
        {
            return ((ClsResult)result).Message;
        }

        /// <summary>
        /// Passing an owner makes the message box modal to that window instead of free-floating.
        /// </summary>
        internal static DialogResult ShowOwnedMessage(object owner, object text, object caption)
        {
            return MessageBox.Show((IWin32Window)owner, (string)text, (string)caption);
        }

        internal static object GetForgetUrl()
        {
            return ClsAddress.ForgetUrl;
        }

        /// <summary>
        /// Process.Start can return null when no new process is created, for example when an
        /// existing process opens a URL or document.
        /// </summary>
        internal static object StartProcessWithArgs(object fileName, object arguments)
        {
            return Process.Start((string)fileName, (string)arguments);
        }

        internal static object GetApplyUrl()
        {
            return ClsAddress.ApplyUrl;
        }

        internal static void SetWindowState(object form, FormWindowState state)
        {
            ((Form)form).WindowState = state;
        }

        internal static object GetOnlineUrl()
        {
            return ClsAddress.OnlineUrl;
        }

        internal static object GetQuestUrl()
        {
            return ClsAddress.QuestUrl;
        }

        internal static object GetAnswerUrl()
        {
            return ClsAddress.AnswerUrl;
        }

        /// <summary>
        /// In a handler such as FormClosing, setting Cancel to true stops the pending action and
        /// false lets it continue.
        /// </summary>
        internal static void SetCancel(object args, bool cancel)
        {
            ((CancelEventArgs)args).Cancel = cancel;
        }

        /// <summary>
        /// Convert.ToInt32 returns 0 for null and parses "007" as 7; it throws FormatException for
        /// non-numeric text and OverflowException outside the Int32 range.
        /// </summary>
        internal static int ToInt32(object text)
        {
            return Convert.ToInt32((string)text);
        }

        internal static object BuildReqPara()
        {
            return ClsPackage.BuildReqPara();
        }

        internal static object GetUpdatePackageInfo(object updatePara)
        {
            return ((ClsResUpdatePara)updatePara).PackageInfo;
        }

        internal static object GetUpdateResultData(object result)
        {
            return ((ClsUpdateResult)result).Data;
        }

        internal static object GetDqbbh(object update)
        {
            return ((ClsUpdateBase)update).Dqbbh;
        }

        internal static object GetResFilePackageInfo(object filePara)
        {
            return ((ClsResFilePara)filePara).PackageInfo;
        }

        internal static object GetGxwjmc(object fileData)
        {
            return ((ClsFileData)fileData).Gxwjmc;
        }

        internal static int GetFileDataCount(object list)
        {
            return ((List<ClsFileData>)list).Count;
        }

        internal static object StartProcess(object fileName)
        {
            return Process.Start((string)fileName);
        }

        internal static object GetUpdateResultCode(object result)
        {
            return ((ClsUpdateResult)result).Code;
        }

        internal static object GetQzsjBz(object updateData)
        {
            return ((ClsUpdateData)updateData).Qzsj_bz;
        }

        internal static object GetCertificateValidationCallback()
        {
            return ServicePointManager.ServerCertificateValidationCallback;
        }

        /// <summary>
        /// The certificate validation callback is shared by every HTTPS request in the application
        /// domain. Delegate.Combine returns the other operand when one is null, so combining with
        /// the current callback adds a handler instead of replacing it; in a multicast callback
        /// only the last handler's result counts.
        /// </summary>
        internal static object CombineDelegates(object first, object second)
        {
            return Delegate.Combine((Delegate)first, (Delegate)second);
        }

        internal static void SetCertificateValidationCallback(object callback)
        {
            ServicePointManager.ServerCertificateValidationCallback = (RemoteCertificateValidationCallback)callback;
        }

        /// <summary>
        /// For an http or https URL this returns an HttpWebRequest; nothing is sent until the
        /// request stream or the response is requested.
        /// </summary>
        internal static object CreateWebRequest(object url)
        {
            return WebRequest.Create((string)url);
        }

        internal static object GetDefaultCredentials()
        {
            return CredentialCache.DefaultCredentials;
        }

        internal static void SetCredentials(object request, object credentials)
        {
            ((WebRequest)request).Credentials = (ICredentials)credentials;
        }

        internal static void SetRequestMethod(object request, object method)
        {
            ((WebRequest)request).Method = (string)method;
        }

        internal static void SetContentType(object request, object contentType)
        {
            ((WebRequest)request).ContentType = (string)contentType;
        }

        /// <summary>
        /// ContentLength must be set before GetRequestStream and must equal the bytes actually
        /// written, for example 42 for a 42-byte body, or the request fails.
        /// </summary>
        internal static void SetContentLength(object request, long length)
        {
            ((WebRequest)request).ContentLength = length;
        }

        internal static object GetRequestStream(object request)
        {
            return ((WebRequest)request).GetRequestStream();
        }

        internal static void WriteStream(object stream, object buffer, int offset, int count)
        {
            ((Stream)stream).Write((byte[])buffer, offset, count);
        }

        /// <summary>
        /// Closing the request stream completes the body, so it must come before GetResponse.
        /// </summary>
        internal static void CloseStream(object stream)
        {
            ((Stream)stream).Close();
        }

        /// <summary>
        /// For HTTP, GetResponse throws WebException on a failing status or a network error, so the
        /// reading helpers after it run only for a successful response.
        /// </summary>
        internal static object GetResponse(object request)
        {
            return ((WebRequest)request).GetResponse();
        }

        internal static object GetResponseStream(object response)
        {
            return ((WebResponse)response).GetResponseStream();
        }

        /// <summary>
        /// GetEncoding throws ArgumentException for an unknown name; the name chosen decides how
        /// the response bytes are turned into text.
        /// </summary>
        internal static object GetEncoding(object name)
        {
            return Encoding.GetEncoding((string)name);
        }

        internal static object ReadToEnd(object reader)
        {
            return ((TextReader)reader).ReadToEnd();
        }

        /// <summary>
        /// Closing the response returns its connection to the pool; a response left open can stall
        /// later requests to the same host.
        /// </summary>
        internal static void CloseResponse(object response)
        {
            ((WebResponse)response).Close();
        }

        internal static object GetCurrentProcess()
        {
            return Process.GetCurrentProcess();
        }

        /// <summary>
        /// Reading Handle opens a native process handle, which the Process object holds until it is
        /// disposed.
        /// </summary>
        internal static IntPtr GetProcessHandle(object process)
        {
            return ((Process)process).Handle;
        }

        /// <summary>
        /// A null postData makes the browser send a GET, while a byte array turns the navigation
        /// into a POST with those bytes as the body; additionalHeaders can carry a Content-Type
        /// line for it.
        /// </summary>
        internal static void NavigateBrowser(object browser, object url, object targetFrameName, object postData, object additionalHeaders)
        {
            ((WebBrowser)browser).Navigate((string)url, (string)targetFrameName, (byte[])postData, (string)additionalHeaders);
        }
    }
}
