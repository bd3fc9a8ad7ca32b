// Stand-in for the Apache.NMS client, written for this project: it speaks STOMP 1.1 over TCP.
// This file holds the connection factory, the connection with its reader thread, and the
// session, consumer, producer and text message built on it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Apache.NMS.ActiveMQ.Commands;

namespace Apache.NMS.ActiveMQ
{
    public class ConnectionFactory : IConnectionFactory
    {
        private readonly string host;
        private readonly int port;

        // Takes "activemq:tcp://host:port?options" or "tcp://host:port"; the options are ignored.
        public ConnectionFactory(string brokerUri)
        {
            string s = (brokerUri ?? "").Trim();
            if (s.StartsWith("activemq:", StringComparison.OrdinalIgnoreCase))
            {
                s = s.Substring("activemq:".Length);
            }
            Uri uri;
            if (!Uri.TryCreate(s, UriKind.Absolute, out uri) || uri.Scheme != "tcp" || uri.Host.Length == 0)
            {
                throw new NMSException("Unsupported broker URI: " + brokerUri);
            }
            host = uri.Host;
            port = uri.Port > 0 ? uri.Port : 61613;
        }

        public IConnection CreateConnection()
        {
            return new Connection(host, port);
        }
    }

    internal class Connection : IConnection
    {
        private readonly object sync = new object();
        private readonly object writeLock = new object();
        private readonly Dictionary<string, Consumer> consumers = new Dictionary<string, Consumer>();
        private readonly string host;
        private readonly TcpClient client;
        private readonly Stream input;
        private readonly Stream output;
        private string clientId;
        private bool handshaken;
        private bool started;
        private bool closing;
        private volatile bool closed;
        private Thread reader;
        private int nextSubscription;

        // Opens the socket at once, so an unreachable broker throws here; the STOMP handshake
        // waits for the first use, so that ClientId can still be set.
        public Connection(string host, int port)
        {
            this.host = host;
            try
            {
                client = new TcpClient(host, port);
            }
            catch (SocketException e)
            {
                throw new NMSException("Cannot connect to " + host + ":" + port + ": " + e.Message, e);
            }
            client.NoDelay = true;
            output = client.GetStream();
            input = new BufferedStream(output);
        }

        public string ClientId
        {
            get
            {
                return clientId;
            }
            set
            {
                lock (sync)
                {
                    if (handshaken)
                    {
                        throw new NMSException("ClientId must be set before the connection is used.");
                    }
                    clientId = value;
                }
            }
        }

        public void Start()
        {
            lock (sync)
            {
                EnsureConnected();
                started = true;
                EnsureReader();
                Monitor.PulseAll(sync);
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                started = false;
            }
        }

        public void Close()
        {
            lock (sync)
            {
                if (closing)
                {
                    return;
                }
                closing = true;
                started = false;
                Monitor.PulseAll(sync);
            }
            try
            {
                if (handshaken)
                {
                    Write(new StompFrame("DISCONNECT"));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("STOMP disconnect: " + e.Message);
            }
            finally
            {
                closed = true;
                client.Close();
            }
        }

        public ISession CreateSession()
        {
            return new Session(this);
        }

        internal Consumer Subscribe(IDestination destination)
        {
            lock (sync)
            {
                EnsureConnected();
                string id = "sub-" + (++nextSubscription);
                Consumer consumer = new Consumer();
                consumers[id] = consumer;
                StompFrame frame = new StompFrame("SUBSCRIBE");
                frame.Headers["destination"] = StompName(destination);
                frame.Headers["ack"] = "auto";
                frame.Headers["id"] = id;
                Write(frame);
                EnsureReader();
                return consumer;
            }
        }

        internal void Send(IDestination destination, IMessage message, MsgDeliveryMode mode, MsgPriority priority, TimeSpan timeToLive)
        {
            ITextMessage text = message as ITextMessage;
            StompFrame frame = new StompFrame("SEND");
            frame.Body = text == null || text.Text == null ? new byte[0] : Encoding.UTF8.GetBytes(text.Text);
            frame.Headers["destination"] = StompName(destination);
            frame.Headers["content-type"] = "text/plain;charset=utf-8";
            frame.Headers["content-length"] = frame.Body.Length.ToString();
            frame.Headers["persistent"] = mode == MsgDeliveryMode.Persistent ? "true" : "false";
            frame.Headers["priority"] = ((int)priority).ToString();
            lock (sync)
            {
                EnsureConnected();
            }
            Write(frame);
        }

        private static string StompName(IDestination destination)
        {
            ActiveMQQueue queue = destination as ActiveMQQueue;
            if (queue == null)
            {
                throw new NMSException("Only ActiveMQQueue destinations are supported.");
            }
            return "/queue/" + queue.QueueName;
        }

        // Called under the lock: sends CONNECT once and waits for CONNECTED.
        private void EnsureConnected()
        {
            if (closing)
            {
                throw new NMSException("The connection is closed.");
            }
            if (handshaken)
            {
                return;
            }
            StompFrame connect = new StompFrame("CONNECT");
            connect.Headers["accept-version"] = "1.1";
            connect.Headers["host"] = host;
            connect.Headers["heart-beat"] = "0,0";
            if (!string.IsNullOrEmpty(clientId))
            {
                connect.Headers["client-id"] = clientId;
            }
            StompFrame reply = null;
            try
            {
                Write(connect);
                reply = StompFrame.Read(input);
            }
            finally
            {
                if (reply == null || reply.Command != "CONNECTED")
                {
                    // A failed handshake leaves the connection closed.
                    closing = closed = true;
                    client.Close();
                }
            }
            if (reply == null)
            {
                throw new NMSException("The broker closed the connection during the STOMP handshake.");
            }
            if (reply.Command != "CONNECTED")
            {
                string reason = reply.Command == "ERROR" ? ErrorText(reply) : "unexpected " + reply.Command + " frame";
                throw new NMSException("The broker refused the connection: " + reason);
            }
            handshaken = true;
        }

        // Called under the lock.
        private void EnsureReader()
        {
            if (reader == null)
            {
                reader = new Thread(ReadLoop);
                reader.IsBackground = true;
                reader.Name = "STOMP reader";
                reader.Start();
            }
        }

        private void ReadLoop()
        {
            try
            {
                StompFrame frame;
                while ((frame = StompFrame.Read(input)) != null)
                {
                    if (frame.Command == "MESSAGE")
                    {
                        Consumer consumer;
                        lock (sync)
                        {
                            // A stopped connection holds the message back until Start or Close.
                            while (!started && !closing)
                            {
                                Monitor.Wait(sync);
                            }
                            if (closing || !consumers.TryGetValue(frame.Header("subscription") ?? "", out consumer))
                            {
                                continue;
                            }
                        }
                        consumer.Dispatch(new TextMessage(Encoding.UTF8.GetString(frame.Body)));
                    }
                    else if (frame.Command == "ERROR")
                    {
                        Trace.WriteLine("STOMP error from the broker: " + ErrorText(frame));
                    }
                }
            }
            catch (Exception e)
            {
                if (!closed)
                {
                    Trace.WriteLine("STOMP reader stopped: " + e.Message);
                }
            }
        }

        private void Write(StompFrame frame)
        {
            byte[] bytes = frame.ToBytes();
            lock (writeLock)
            {
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
        }

        // The "message" header, or else the first line of the body (which may hold a stack trace).
        private static string ErrorText(StompFrame frame)
        {
            string message = frame.Header("message");
            if (!string.IsNullOrEmpty(message))
            {
                return message;
            }
            return Encoding.UTF8.GetString(frame.Body).Trim().Split('\n')[0].Trim();
        }
    }

    internal class Session : ISession
    {
        private readonly Connection connection;

        public Session(Connection connection)
        {
            this.connection = connection;
        }

        public IMessageConsumer CreateConsumer(IDestination destination)
        {
            return connection.Subscribe(destination);
        }

        public IMessageProducer CreateProducer(IDestination destination)
        {
            return new Producer(connection, destination);
        }
    }

    internal class Consumer : IMessageConsumer
    {
        public event MessageListener Listener;

        // A message that arrives before a listener is attached is dropped.
        internal void Dispatch(IMessage message)
        {
            try
            {
                Listener?.Invoke(message);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Message listener failed: " + e.Message);
            }
        }
    }

    internal class Producer : IMessageProducer
    {
        private readonly Connection connection;
        private readonly IDestination destination;

        public Producer(Connection connection, IDestination destination)
        {
            this.connection = connection;
            this.destination = destination;
        }

        public ITextMessage CreateTextMessage()
        {
            return new TextMessage(null);
        }

        public void Send(IMessage message, MsgDeliveryMode deliveryMode, MsgPriority priority, TimeSpan timeToLive)
        {
            connection.Send(destination, message, deliveryMode, priority, timeToLive);
        }
    }

    internal class TextMessage : ITextMessage
    {
        public TextMessage(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }
}
