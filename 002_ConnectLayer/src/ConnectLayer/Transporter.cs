/*
 * Abstract base for transports, whose subclasses hold the socket, address and port and implement
 * sending, buffering received Data, polling via Update, and shutdown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace ConnectLayer
{
    public abstract class Transporter
    {
        protected Socket socket;
        protected IPAddress ipAddr;
        protected int port;

        public abstract bool SentData(TransType type, byte[] data, int clientID = -1);
        public abstract bool SendOperation(Data data, int clientID = -1);
        public abstract bool PopBuffer(ref List<Data> buffer);
        public abstract int GetBufferCount();
        public abstract bool Update(bool waitReceives = true);
        public abstract void Stop();
        public abstract void FlushLog();

        public int Key
        {
            get;
            set;
        }

        public byte[] AuthData { get; set; }

        public int ID
        {
            get;
            // Only subclasses can assign ID, while outside code can read it.
            protected set;
        }

        /// <summary>
        /// It starts empty rather than null until a subclass sets it.
        /// </summary>
        protected string host = String.Empty;
    }
}
