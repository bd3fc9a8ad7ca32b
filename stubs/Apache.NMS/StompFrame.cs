// Stand-in for the Apache.NMS client, written for this project: it speaks STOMP 1.1 over TCP.
// This file reads and writes single STOMP frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Apache.NMS.ActiveMQ
{
    internal class StompFrame
    {
        public string Command;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public byte[] Body = new byte[0];

        public StompFrame(string command)
        {
            Command = command;
        }

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }

        public byte[] ToBytes()
        {
            // The header names and values sent here hold no character that STOMP 1.1 escapes.
            StringBuilder text = new StringBuilder();
            text.Append(Command).Append('\n');
            foreach (KeyValuePair<string, string> header in Headers)
            {
                text.Append(header.Key).Append(':').Append(header.Value).Append('\n');
            }
            text.Append('\n');
            MemoryStream bytes = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes(text.ToString());
            bytes.Write(head, 0, head.Length);
            bytes.Write(Body, 0, Body.Length);
            bytes.WriteByte(0);
            return bytes.ToArray();
        }

        // Returns null when the stream ends before a frame starts.
        public static StompFrame Read(Stream stream)
        {
            string command;
            do
            {
                // Empty lines between frames are heart-beats.
                command = ReadLine(stream);
                if (command == null)
                {
                    return null;
                }
            }
            while (command.Length == 0);

            // Header values stay escaped: the ones read here (subscription, message) need no unescaping.
            StompFrame frame = new StompFrame(command);
            string line;
            while ((line = ReadLine(stream)) != null && line.Length > 0)
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string name = line.Substring(0, colon);
                string value = line.Substring(colon + 1);
                // When a header repeats, the first value counts.
                if (!frame.Headers.ContainsKey(name))
                {
                    frame.Headers[name] = value;
                }
            }
            if (line == null)
            {
                throw new EndOfStreamException("The connection closed inside a STOMP frame.");
            }

            int length;
            if (int.TryParse(frame.Header("content-length"), out length) && length >= 0)
            {
                frame.Body = new byte[length];
                int done = 0;
                while (done < length)
                {
                    int n = stream.Read(frame.Body, done, length - done);
                    if (n <= 0)
                    {
                        throw new EndOfStreamException("The connection closed inside a STOMP body.");
                    }
                    done += n;
                }
                if (stream.ReadByte() != 0)
                {
                    throw new InvalidDataException("A STOMP frame did not end with NUL.");
                }
            }
            else
            {
                MemoryStream body = new MemoryStream();
                int b;
                while ((b = stream.ReadByte()) != 0)
                {
                    if (b < 0)
                    {
                        throw new EndOfStreamException("The connection closed inside a STOMP body.");
                    }
                    body.WriteByte((byte)b);
                }
                frame.Body = body.ToArray();
            }
            return frame;
        }

        // Reads up to LF and drops a CR before it; null at the end of the stream.
        private static string ReadLine(Stream stream)
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                {
                    return null;
                }
                line.WriteByte((byte)b);
            }
            string text = Encoding.UTF8.GetString(line.ToArray());
            return text.EndsWith("\r") ? text.Substring(0, text.Length - 1) : text;
        }
    }
}
