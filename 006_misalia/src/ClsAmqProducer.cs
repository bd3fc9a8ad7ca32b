/*
 * Sends string replies as non-persistent text messages to the return queue of the taxpayer and
 * terminal, over one connection created in the constructor. The constructor has no catch, unlike
 * the consumer's, so a bad address or an unreachable broker throws to the caller. Produce and Stop
 * only write their failures to the console.
 */
using System;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.ActiveMQ.Commands;
using System.Runtime.CompilerServices;

namespace misalia
{
    class ClsAmqProducer
    {
        /// <summary>
        /// 内部变量声明
        /// </summary>
        private Object factory;
        private Object connection;
        private Object url;
        private Object queueName;

        /// <summary>
        /// 构造方法
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClsAmqProducer()
        {
            url = "activemq:tcp://" + ClsAddress.Bip + ":" + ClsAddress.Bport + "?wireFormat.maxInactivityDuration=0&jms.useAsyncSend=false";
            // The .return suffix keeps replies apart from the queue the consumer reads, for
            // example "A.B.return" for taxpayer "A" and terminal "B".
            queueName = ClsTaxpayer.Sh + "." + ClsTaxpayer.StrKPRDM + ".return";
            factory = new ConnectionFactory((string)url);//创建ActiveMQConnectionFactory对象；
            connection = ((IConnectionFactory)factory).CreateConnection();//创建连接对象。
        }

        /// <summary>
        /// 生产者产生消息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Produce(string value)
        {
            try
            {
                // Each call builds its own session and producer from the shared connection, so
                // Produce needs no setup between calls.
                Apache.NMS.ISession session = ((IConnection)connection).CreateSession();

                //生成消息对象。ActiveMQ支持五种：ActiveMQBytesMessage,ActiveMQMapMessage,ActiveMQObjectMessage,ActiveMQStreamMessage,ActiveMQTextMessage。
                Apache.NMS.IMessageProducer producer = session.CreateProducer(new Apache.NMS.ActiveMQ.Commands.ActiveMQQueue((string)queueName));
                Apache.NMS.ITextMessage request = producer.CreateTextMessage();
                request.Text = value;

                // With NonPersistent delivery the broker keeps the message only in memory, so it
                // may be lost if the broker restarts before the message is read.
                producer.Send(request, Apache.NMS.MsgDeliveryMode.NonPersistent, Apache.NMS.MsgPriority.Normal, System.TimeSpan.MinValue);//发送消息
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            try
            {
                ((IConnection)connection).Stop();
                ((IConnection)connection).Close();
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }
    }
}
