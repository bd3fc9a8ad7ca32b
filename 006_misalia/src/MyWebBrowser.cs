using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace misalia
{
    /// <summary>
    /// 浏览器控件：在 WebBrowser 之上通过 DWebBrowserEvents2 连接点转发 NavigateError 事件
    /// </summary>
    class MyWebBrowser : WebBrowser
    {
        private AxHost.ConnectionPointCookie cookie;

        public event EventHandler<WebBrowserNavigateErrorEventArgs> NavigateError;

        protected override void CreateSink()
        {
            base.CreateSink();
            cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new EventSink(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            if (cookie != null)
            {
                cookie.Disconnect();
                cookie = null;
            }
            base.DetachSink();
        }

        protected virtual void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            NavigateError?.Invoke(this, e);
        }

        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
        public interface DWebBrowserEvents2
        {
            [DispId(271)]
            void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);
        }

        private class EventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly MyWebBrowser browser;

            public EventSink(MyWebBrowser browser)
            {
                this.browser = browser;
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                WebBrowserNavigateErrorEventArgs e = new WebBrowserNavigateErrorEventArgs((string)url, (string)frame, (int)statusCode, cancel);
                browser.OnNavigateError(e);
                cancel = e.Cancel;
            }
        }
    }
}
