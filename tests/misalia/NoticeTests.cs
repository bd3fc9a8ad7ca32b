using System;
using System.Collections.Generic;
using System.Threading;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.ActiveMQ.Commands;
using misalia;
using Xunit;
using static Tests.WinForms;

namespace Tests.misalia
{
    /// <summary>MQ notices: the main window listens on {Sh}.{StrKPRDM} at the broker .ci/run starts.</summary>
    public class NoticeTests
    {
        [Fact]
        public void MessageOnTheTerminalsQueueReachesTheMainWindow()
        {
            StartTests.Start();
            ClsTaxpayer.Sh = "91110000000000000X";
            ClsTaxpayer.StrKPRDM = "N" + DateTime.Now.Ticks;
            using (FrmMain main = new FrmMain("1.0.0", ClsJsonTools.ObjectToJson(new ClsResPara())))
            {
                main.Show();
                Queue<string> queue = Get<Queue<string>>(main, "msgQueue");
                IConnection connection = new ConnectionFactory("activemq:tcp://127.0.0.1:" + ClsAddress.Bport).CreateConnection();
                IMessageProducer producer = connection.CreateSession().CreateProducer(new ActiveMQQueue(ClsTaxpayer.Sh + "." + ClsTaxpayer.StrKPRDM));
                ITextMessage message = producer.CreateTextMessage();
                message.Text = "发票已开具";
                producer.Send(message, MsgDeliveryMode.NonPersistent, MsgPriority.Normal, TimeSpan.Zero);
                for (int i = 0; i < 100 && queue.Count == 0; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal("发票已开具", queue.Peek());
                Call(main, "GetMsg");
                Assert.Empty(queue);
                // Mono crashes at shutdown on a tray icon still showing its balloon
                Get<System.Windows.Forms.NotifyIcon>(main, "notify").Visible = false;
                connection.Close();
                Get<ClsAmqConsumer>(main, "consumer").Stop();
                main.Hide();
            }
        }
    }
}
