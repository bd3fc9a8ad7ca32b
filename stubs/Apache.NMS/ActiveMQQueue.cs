// Stand-in for the Apache.NMS client, written for this project: it speaks STOMP 1.1 over TCP.
// This file holds the queue destination.
using System;

namespace Apache.NMS.ActiveMQ.Commands
{
    public class ActiveMQQueue : IDestination
    {
        public ActiveMQQueue(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A queue needs a name.", "name");
            }
            QueueName = name;
        }

        public string QueueName { get; private set; }

        public override string ToString()
        {
            return "queue://" + QueueName;
        }
    }
}
