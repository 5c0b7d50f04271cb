/*
 * Base for a data connection: subclasses get the settings at construction, implement sending,
 * connection state and disposal, and report traffic through the protected Notify methods, which
 * raise the public events.
 */
using PeltaZo.Utils.IoT.Events;
using System;
using System.Collections.Generic;

namespace PeltaZo.Utils.IoT.Connector.Data
{
    public abstract class ADataBackend
    {
        /// <summary>
        /// The caller's dictionary is kept by reference, so later changes to it are seen here.
        /// </summary>
        protected Dictionary<string, string> settings;

        public event EventHandler<DataEvent> ClientIncomming;

        public event EventHandler<DataEvent> ClientSending;

        protected ADataBackend(Dictionary<string, string> settings)
        {
            this.settings = settings;
        }

        public abstract bool IsConnected { get; }

        public abstract void Send(string topic, string data);

        public abstract void Dispose();

        protected void NotifyClientIncomming(DataEvent e)
        {
            ClientIncomming?.Invoke(this, e);
        }

        protected void NotifyClientSending(DataEvent e)
        {
            ClientSending?.Invoke(this, e);
        }
    }
}
