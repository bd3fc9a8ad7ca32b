/*
 * Listens on a broker queue named after the taxpayer and terminal, and copies the body of each
 * incoming text message into a string queue that the caller supplies. The constructor builds the
 * connection. Begin must then run once to set the client id, start the connection and attach the
 * listener, and Stop closes the connection. Every step logs its failures instead of throwing them.
 * The shared queue is filled on the broker's delivery thread, so readers must lock the same queue
 * object.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.ActiveMQ.Commands;
using log4net;
using log4net.Config;
using System.Collections;
using System.Runtime.CompilerServices;


namespace misalia
{
     class ClsAmqConsumer
    {
         static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 内部变量声明
        /// </summary>
        private Object factory;
        private Object connection;
        private Object url;
        private Object queueName;
        
        /// <summary>
        /// The caller owns this queue, and the listener only ever enqueues into it while holding a
        /// lock on this instance.
        /// </summary>
        private Queue<string> msgQueue;
        
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="msgQueue">接收消息的队列</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClsAmqConsumer(Queue<string> msgQueue) 
        {
            url = "";
            queueName = "";
            try
            {
                this.msgQueue = msgQueue;
                // maxInactivityDuration=0 turns off the inactivity monitor, so an idle link is not
                // dropped, and useAsyncSend=false keeps sends synchronous.
                url = "activemq:tcp://" + ClsAddress.Bip + ":" + ClsAddress.Bport + "?wireFormat.maxInactivityDuration=0&jms.useAsyncSend=false";
                // With Sh "A" and StrKPRDM "B" this yields "A.B", and the producer replies on
                // "A.B.return".
                queueName = ClsTaxpayer.Sh + "." + ClsTaxpayer.StrKPRDM;
                factory = new ConnectionFactory((string)url);//消费者同生产者一样，创建ActiveMQConnectionFactory对象
                // If this throws, connection stays null, so later calls to Begin or Stop fail
                // inside their own catch blocks and nothing is ever received.
                connection = ((IConnectionFactory)factory).CreateConnection();//创建连接对象
            }
            catch(System.Exception e)
            {
                log.Error(e.Message);
            }
        }

        /// <summary>
        /// 启动监听服务
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Begin()
        {
				// The client id is assigned before Start and reuses the queue name, so it is the
				// same for every consumer of one taxpayer and terminal.
				try
				{
					//设置id
                    ((IConnection)connection).ClientId = (string)queueName;
                    ((IConnection)connection).Start();//启动连接
					
					Apache.NMS.ISession session = ((IConnection)connection).CreateSession();//创建针对该连接的Session
					
					//创建消费者对象
					//ActiveMQ支持四种ActiveMQQueue,ActiveMQTopic,ActiveMQTempQueue,ActiveMQTempTopic
					Apache.NMS.IMessageConsumer consumer = session.CreateConsumer(new Apache.NMS.ActiveMQ.Commands.ActiveMQQueue((string)queueName));

					
					//接受消息
					consumer.Listener += new Apache.NMS.MessageListener(ConsumerListener);
				 }
				 catch (System.Exception e)
				 {
                     log.Error(e.Message);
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
                catch(System.Exception e)
                {
                    log.Error(e.Message);
                }
        }

        /// <summary>
        /// 监听消息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConsumerListener(Apache.NMS.IMessage message)
		{
			try
			{
                // A message that is not text gives null here, so reading Text throws and the catch
                // logs the error without enqueuing anything.
                Apache.NMS.ITextMessage text = message as Apache.NMS.ITextMessage;
                log.Info("接收到的消息为：" + text.Text);
                // Queue<T> is not thread-safe, so this lock keeps the delivery thread and readers
                // of the same queue from touching it at once.
                lock (msgQueue)
                {
                    msgQueue.Enqueue(text.Text);
                }
			}
			 catch(System.Exception e)
			{
                log.Error(e.Message);
			}
		}
    }
}
