// Stand-in for the Apache.NMS client, written for this project: it speaks STOMP 1.1 over TCP and
// offers only the members that the project's callers use. This file holds the public contracts.
using System;

namespace Apache.NMS
{
    public delegate void MessageListener(IMessage message);

    public enum MsgDeliveryMode
    {
        Persistent,
        NonPersistent
    }

    // The value is the STOMP/JMS priority, sent as the "priority" header.
    public enum MsgPriority
    {
        Normal = 5
    }

    public class NMSException : Exception
    {
        public NMSException(string message) : base(message)
        {
        }

        public NMSException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public interface IConnectionFactory
    {
        IConnection CreateConnection();
    }

    public interface IConnection
    {
        string ClientId { get; set; }
        void Start();
        void Stop();
        void Close();
        ISession CreateSession();
    }

    public interface ISession
    {
        IMessageConsumer CreateConsumer(IDestination destination);
        IMessageProducer CreateProducer(IDestination destination);
    }

    public interface IDestination
    {
    }

    public interface IMessage
    {
    }

    public interface ITextMessage : IMessage
    {
        string Text { get; set; }
    }

    public interface IMessageConsumer
    {
        event MessageListener Listener;
    }

    public interface IMessageProducer
    {
        ITextMessage CreateTextMessage();
        void Send(IMessage message, MsgDeliveryMode deliveryMode, MsgPriority priority, TimeSpan timeToLive);
    }
}
