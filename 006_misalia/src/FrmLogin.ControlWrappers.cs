/*
 * Gathers into one partial of the login form the framework calls that the form needs, each wrapped
 * in a static method that takes the target as object and casts it back to its real type. The
 * wrappers cover mouse dragging and key filtering, certificate store lookups and expiry checks,
 * building and laying out the controls, timers, resource loading and obtaining a log4net logger.
 * Each one does a single property read, property write, event subscription or call, so the order
 * of calls matters only where the wrapped API needs it. Examples are opening a store before
 * touching it, or pairing BeginInit with EndInit and SuspendLayout with ResumeLayout. A cast to
 * the wrong type throws InvalidCastException at the wrapper.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using log4net;

namespace misalia
{
    public partial class FrmLogin : Form
    {
        /// <summary>
        /// System.Timers.Timer requires an Interval greater than zero and no larger than
        /// Int32.MaxValue milliseconds, otherwise ArgumentException is thrown; the double allows
        /// fractional milliseconds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTimersTimerInterval(object e, double o)
        {
            ((System.Timers.Timer)e).Interval = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void StartTimersTimer(object e)
        {
            ((System.Timers.Timer)e).Start();
        }

        /// <summary>
        /// With AutoReset false the timer raises Elapsed once after Start and then stops; with true
        /// it repeats every Interval.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTimersTimerAutoReset(object e, bool o)
        {
            ((System.Timers.Timer)e).AutoReset = o;
        }

        /// <summary>
        /// The button is read from MouseEventArgs, so a handler can react only to, for example,
        /// MouseButtons.Left presses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MouseButtons GetMouseButton(object e)
        {
            return ((MouseEventArgs)e).Button;
        }

        /// <summary>
        /// X and Y are relative to the control that raised the event, not to the screen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMouseX(object e)
        {
            return ((MouseEventArgs)e).X;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMouseY(object e)
        {
            return ((MouseEventArgs)e).Y;
        }

        /// <summary>
        /// Control.MousePosition is in screen coordinates; subtracting a press point from
        /// GetMouseX/GetMouseY gives a top-left for SetFormLocation, e.g. a press at (10, 5) with
        /// the cursor now at (300, 200) gives (290, 195).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Point GetMousePosition()
        {
            return Control.MousePosition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormLocation(object e, Point o)
        {
            ((Form)e).Location = o;
        }

        /// <summary>
        /// Setting Handled to true through SetKeyPressHandled drops the character, so a KeyPress
        /// handler can filter input using GetKeyChar and IsDigit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static char GetKeyChar(object e)
        {
            return ((KeyPressEventArgs)e).KeyChar;
        }

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not only '0' to '9', so Arabic-Indic
        /// digits also return true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsDigit(char e)
        {
            return char.IsDigit(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetKeyPressHandled(object e, bool o)
        {
            ((KeyPressEventArgs)e).Handled = o;
        }

        /// <summary>
        /// Regex.IsMatch throws ArgumentNullException when the string is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RegexIsMatch(object e, object o)
        {
            return ((Regex)e).IsMatch((string)o);
        }

        /// <summary>
        /// Indexing throws IndexOutOfRangeException when the index is negative or at least the
        /// string length, and NullReferenceException on a null string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static char GetCharAt(object e, int o)
        {
            return ((string)e)[o];
        }

        /// <summary>
        /// StringBuilder.Append returns the same builder, so results can be chained; a null string
        /// appends nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object AppendText(object e, object o)
        {
            return ((StringBuilder)e).Append((string)o);
        }

        /// <summary>
        /// SelectionStart places the caret; setting it to the text length after changing Text puts
        /// the caret at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSelectionStart(object e, int o)
        {
            ((TextBoxBase)e).SelectionStart = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetKeyValue(object e)
        {
            return ((KeyEventArgs)e).KeyValue;
        }

        /// <summary>
        /// A store must be opened before its Certificates are read, and with a write flag such as
        /// ReadWrite before AddToStore or RemoveFromStore are used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void OpenStore(object e, OpenFlags o)
        {
            ((X509Store)e).Open(o);
        }

        /// <summary>
        /// Reading Certificates returns the certificates loaded from the opened store, which
        /// FindCertificates and GetCertificateAt then work on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetStoreCertificates(object e)
        {
            return ((X509Store)e).Certificates;
        }

        /// <summary>
        /// Find returns a new collection, empty when nothing matches; passing true as the last
        /// argument keeps only certificates that pass chain validation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FindCertificates(object e, X509FindType o, object z, bool aa)
        {
            return ((X509Certificate2Collection)e).Find(o, z, aa);
        }

        /// <summary>
        /// Works on certificate collections because X509Certificate2Collection derives, through
        /// X509CertificateCollection, from CollectionBase.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetCollectionCount(object e)
        {
            return ((CollectionBase)e).Count;
        }

        /// <summary>
        /// Index runs from zero to GetCollectionCount minus one; out-of-range values throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCertificateAt(object e, int o)
        {
            return ((X509Certificate2Collection)e)[o];
        }

        /// <summary>
        /// NotAfter is given in local time, the same clock as GetNow, so the two compare directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetNotAfter(object e)
        {
            return ((X509Certificate2)e).NotAfter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetNow()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// IsEarlier(GetNotAfter(cert), GetNow()) is true for an expired certificate, e.g. one
        /// whose NotAfter was an hour ago; a certificate expiring exactly now gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEarlier(DateTime e, DateTime o)
        {
            return e < o;
        }

        /// <summary>
        /// The certificate is matched against the store opened by OpenStore.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RemoveFromStore(object e, object o)
        {
            ((X509Store)e).Remove((X509Certificate2)o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddToStore(object e, object o)
        {
            ((X509Store)e).Add((X509Certificate2)o);
        }

        /// <summary>
        /// Closing releases the store handle; the store object can be opened again afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseStore(object e)
        {
            ((X509Store)e).Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object e)
        {
            ((IDisposable)e).Dispose();
        }

        /// <summary>
        /// Calls the protected Dispose(bool), reachable here because the wrapper is a member of
        /// FrmLogin; true also disposes managed components.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeForm(object e, bool o)
        {
            ((FrmLogin)e).Dispose(o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type GetTypeFromHandle(RuntimeTypeHandle e)
        {
            return Type.GetTypeFromHandle(e);
        }

        /// <summary>
        /// Must be matched by EndInit on the same object once its properties are set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BeginInit(object e)
        {
            ((ISupportInitialize)e).BeginInit();
        }

        /// <summary>
        /// Must be matched by ResumeControlLayout; layout work is deferred until then.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SuspendControlLayout(object e)
        {
            ((Control)e).SuspendLayout();
        }

        /// <summary>
        /// Controls that don't allow a transparent back colour throw ArgumentException when
        /// SetBackColor is given this value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Color GetTransparentColor()
        {
            return Color.Transparent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetBackColor(object e, Color o)
        {
            ((Control)e).BackColor = o;
        }

        /// <summary>
        /// Returned as object and cast back to Cursor in SetCursor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetHandCursor()
        {
            return Cursors.Hand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCursor(object e, object o)
        {
            ((Control)e).Cursor = (Cursor)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetControlLocation(object e, Point o)
        {
            ((Control)e).Location = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetControlName(object e, object o)
        {
            ((Control)e).Name = (string)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetControlSize(object e, Size o)
        {
            ((Control)e).Size = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetPictureBoxTabIndex(object e, int o)
        {
            ((PictureBox)e).TabIndex = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetPictureBoxTabStop(object e, bool o)
        {
            ((PictureBox)e).TabStop = o;
        }

        /// <summary>
        /// Each call adds another subscription, so adding the same handler twice makes it run twice
        /// per click.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddClickHandler(object e, object o)
        {
            ((Control)e).Click += (EventHandler)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTextBoxBorderStyle(object e, BorderStyle o)
        {
            ((TextBoxBase)e).BorderStyle = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFont(object e, object o)
        {
            ((Control)e).Font = (Font)o;
        }

        /// <summary>
        /// A MaxLength of zero lifts the form's own limit instead of blocking all input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMaxLength(object e, int o)
        {
            ((TextBoxBase)e).MaxLength = o;
        }

        /// <summary>
        /// The character '\0' shows the text in plain form; any other character masks each typed
        /// character.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetPasswordChar(object e, char o)
        {
            ((TextBox)e).PasswordChar = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTabIndex(object e, int o)
        {
            ((Control)e).TabIndex = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddKeyDownHandler(object e, object o)
        {
            ((Control)e).KeyDown += (KeyEventHandler)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoSize(object e, bool o)
        {
            ((Control)e).AutoSize = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetUseVisualStyleBackColor(object e, bool o)
        {
            ((ButtonBase)e).UseVisualStyleBackColor = o;
        }

        /// <summary>
        /// Raising MinimumSize above the current Size grows the control to the minimum.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMinimumSize(object e, Size o)
        {
            ((Control)e).MinimumSize = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddDocumentCompletedHandler(object e, object o)
        {
            ((WebBrowser)e).DocumentCompleted += (WebBrowserDocumentCompletedEventHandler)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddTextChangedHandler(object e, object o)
        {
            ((Control)e).TextChanged += (EventHandler)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddKeyPressHandler(object e, object o)
        {
            ((Control)e).KeyPress += (KeyPressEventHandler)o;
        }

        /// <summary>
        /// The result is the ElementStyle that SetStyleClass and SetCornerType cast it to and
        /// change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetBackgroundStyle(object e)
        {
            return ((BaseItemControl)e).BackgroundStyle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetStyleClass(object e, object o)
        {
            ((ElementStyle)e).Class = (string)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCornerType(object e, eCornerType o)
        {
            ((ElementStyle)e).CornerType = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDefaultCursor()
        {
            return Cursors.Default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetItemControlStyle(object e, eDotNetBarStyle o)
        {
            ((BaseItemControl)e).Style = o;
        }

        /// <summary>
        /// The interval is in whole milliseconds and must be at least one, otherwise
        /// ArgumentOutOfRangeException is thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTimerInterval(object e, int o)
        {
            ((System.Windows.Forms.Timer)e).Interval = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddTickHandler(object e, object o)
        {
            ((System.Windows.Forms.Timer)e).Tick += (EventHandler)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSizeMode(object e, PictureBoxSizeMode o)
        {
            ((PictureBox)e).SizeMode = o;
        }

        /// <summary>
        /// Down, move and up handlers together support dragging a borderless form, since without a
        /// title bar there is nothing else to drag by.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMouseDownHandler(object e, object o)
        {
            ((Control)e).MouseDown += (MouseEventHandler)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMouseMoveHandler(object e, object o)
        {
            ((Control)e).MouseMove += (MouseEventHandler)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMouseUpHandler(object e, object o)
        {
            ((Control)e).MouseUp += (MouseEventHandler)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleMode(object e, AutoScaleMode o)
        {
            ((ContainerControl)e).AutoScaleMode = o;
        }

        /// <summary>
        /// ResourceManager.GetObject returns null for an unknown name, which SetBackgroundImage and
        /// SetIcon then accept and clear the image or icon with.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetResourceObject(object e, object o)
        {
            return ((ResourceManager)e).GetObject((string)o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetBackgroundImage(object e, object o)
        {
            ((Control)e).BackgroundImage = (Image)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetClientSize(object e, Size o)
        {
            ((Form)e).ClientSize = o;
        }

        /// <summary>
        /// Returned as object and cast back to Control.ControlCollection in AddControl.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetControls(object e)
        {
            return ((Control)e).Controls;
        }

        /// <summary>
        /// Adding a control sets its Parent, removing it from any earlier container.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddControl(object e, object o)
        {
            ((Control.ControlCollection)e).Add((Control)o);
        }

        /// <summary>
        /// With FormBorderStyle.None the form has no caption, system buttons or resize border, so
        /// minimise and close have to come from its own controls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormBorderStyle(object e, FormBorderStyle o)
        {
            ((Form)e).FormBorderStyle = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetIcon(object e, object o)
        {
            ((Form)e).Icon = (Icon)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMaximizeBox(object e, bool o)
        {
            ((Form)e).MaximizeBox = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMinimizeBox(object e, bool o)
        {
            ((Form)e).MinimizeBox = o;
        }

        /// <summary>
        /// Sets the same Name property as SetControlName.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormControlName(object e, object o)
        {
            ((Control)e).Name = (string)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetStartPosition(object e, FormStartPosition o)
        {
            ((Form)e).StartPosition = o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddFormClosingHandler(object e, object o)
        {
            ((Form)e).FormClosing += (FormClosingEventHandler)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddLoadHandler(object e, object o)
        {
            ((Form)e).Load += (EventHandler)o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EndInit(object e)
        {
            ((ISupportInitialize)e).EndInit();
        }

        /// <summary>
        /// With false the pending layout is not run; PerformControlLayout then applies it once for
        /// the whole form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResumeControlLayout(object e, bool o)
        {
            ((Control)e).ResumeLayout(o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PerformControlLayout(object e)
        {
            ((Control)e).PerformLayout();
        }

        /// <summary>
        /// NoInlining keeps this a real call frame, so GetCurrentMethod returns this wrapper
        /// itself, whose declaring type, read by GetDeclaringType, is FrmLogin.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurrentMethod()
        {
            return MethodBase.GetCurrentMethod();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type GetDeclaringType(object e)
        {
            return ((MemberInfo)e).DeclaringType;
        }

        /// <summary>
        /// LogManager.GetLogger(Type) returns a logger named after the type's full name, and the
        /// same logger for repeated calls with that type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLogger(Type e)
        {
            return LogManager.GetLogger(e);
        }
    }
}
