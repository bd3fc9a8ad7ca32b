using System;
using System.Windows.Forms;
using misalia;
using Xunit;
using static Tests.WinForms;

namespace Tests.misalia
{
    public class MainWindowTests
    {
        /// <summary>注销, minimise and × lie inside the window at the size the window forces on loading.</summary>
        [Fact]
        public void TitleButtonsStayInsideTheWindow()
        {
            StartTests.Start();
            using (FrmMain main = new FrmMain("1.0.0", ClsJsonTools.ObjectToJson(new ClsResPara())))
            {
                main.Show();
                foreach (string name in new[] { "btnSd", "btnZxh", "btnGb" })
                {
                    Button button = Get<Button>(main, name);
                    Assert.True(main.ClientRectangle.Contains(main.RectangleToClient(button.RectangleToScreen(button.ClientRectangle))), name);
                }
                Get<NotifyIcon>(main, "notify").Visible = false;
                main.Hide();
            }
        }

        /// <summary>Logout, once confirmed, hides the main window and shows the login window again.</summary>
        [Fact]
        public void LogoutShowsTheLoginWindowAgain()
        {
            StartTests.Start();
            // no update check: the login window it shows again would start one
            ClsPublic.xmlAdaptor.SetElementValue("配置Pub_Address/SecurityLogonUrl/ThunderPhoenix", "0");
            using (FrmLogin login = new FrmLogin())
            using (FrmMain main = new FrmMain("1.0.0", ClsJsonTools.ObjectToJson(new ClsResPara())))
            {
                Program.frmLogin = login;
                main.Show();
                Assert.Contains("是否确认注销账户", Answering(() => Call(main, "btnSd_Click", null, EventArgs.Empty)));
                Assert.True(login.Visible);
                Get<System.Threading.Thread>(login, "thread").Join();
                Assert.False(main.Visible);
                Get<NotifyIcon>(main, "notify").Visible = false;
                login.Hide();
            }
        }
    }
}
