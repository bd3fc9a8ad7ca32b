/*
 * Carries the details of a failed browser navigation (target URL, frame, status code and a cancel
 * flag) as event data. Building an instance also logs the status code through a class-wide log4net
 * logger and, for one particular code, shows a message box to the user.
 */
using log4net;
using System;

namespace misalia
{
    class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Held as object even though only strings are stored; the Url getter casts it back to
        /// string.
        /// </summary>
        private object urlValue;
        private object frameValue;
        private int statusCodeValue;
        private bool cancelValue;
        /// <summary>
        /// Shared by all instances and set once in the static constructor, which runs before any
        /// instance constructor, so it is already assigned when the constructor logs.
        /// </summary>
        static ILog log;
        public WebBrowserNavigateErrorEventArgs(string url, string frame, int statusCode, bool cancel)
        {
            log.Error("!" + statusCode);
            // Only this exact code shows the modal box, and the call blocks until the user presses
            // OK, so the fields below are set only after it closes.
            if (statusCode == -2146697211)
            {
                System.Windows.Forms.MessageBox.Show("WebBrowserNavigateErrorEventArgs", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
            this.urlValue = url;
            frameValue = frame;
            statusCodeValue = statusCode;
            cancelValue = cancel;
        }
        public string Url
        {
            get
            {
                return (string)urlValue;
            }
            set
            {
                this.urlValue = value;
            }
        }

        public string Frame
        {
            get
            {
                return (string)frameValue;
            }
            set
            {
                this.frameValue = value;
            }
        }

        public int StatusCode
        {
            get
            {
                return this.statusCodeValue;
            }
            set
            {
                this.statusCodeValue = value;
            }
        }

        public bool Cancel
        {
            get
            {
                return this.cancelValue;
            }
            set
            {
                this.cancelValue = value;
            }
        }
        static WebBrowserNavigateErrorEventArgs()
        {
            log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
}
