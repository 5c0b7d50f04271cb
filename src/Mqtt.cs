/*
 * Bridges an MQTT broker to the data backend: the constructor builds a client from the settings
 * and connects at once, incoming publishes become DataEvent objects, and Send publishes a string
 * and reports it the same way. Dispose detaches the handler, disconnects and clears the client,
 * after which IsConnected reports false.
 */
using PeltaZo.Utils.IoT.Events;
using System;
using System.Collections.Generic;
using System.Text;
using uPLibrary.Networking.M2Mqtt;

namespace PeltaZo.Utils.IoT.Connector.Data
{
    public class Mqtt : ADataBackend, IDisposable
    {
        private MqttClient client;

        private bool disposedValue = false;

        public Mqtt(Dictionary<string, string> settings) : base(settings)
        {
            // The port falls back to 1883 when there is no "port" key, and a non-numeric value
            // makes int.Parse throw.
            int port = 1883;
            if (this.settings.ContainsKey("port"))
            {
                port = int.Parse(this.settings["port"]);
            }
            // The "server" key is required, and the connection is plain TCP with no TLS.
            client = new MqttClient(this.settings["server"], port, false, null, null, MqttSslProtocols.None);
            Connect();
        }

        private void Connect()
        {
            client.MqttMsgPublishReceived += Client_MqttMsgPublishReceived;
            if (settings.ContainsKey("user") && settings.ContainsKey("pass"))
            {
                // Each connect uses a new GUID as client id, and credentials are sent only when
                // both "user" and "pass" are present.
                client.Connect(Guid.NewGuid().ToString(), settings["user"], settings["pass"]);
            }
            else
            {
                client.Connect(Guid.NewGuid().ToString());
            }

            if (settings.ContainsKey("topic"))
            {
                // A "topic" value such as "a;b" yields two filters, each subscribed at QoS 1.
                byte[] qos = new byte[settings["topic"].Split(';').Length];
                for (int i = 0; i < qos.Length; i++)
                {
                    qos[i] = 1;
                }
                client.Subscribe(settings["topic"].Split(';'), qos);
            }
            else
            {
                byte[] qos = new byte[1];
                qos[0] = 1;
                // Without a "topic" key, the multi-level wildcard subscribes to every topic.
                client.Subscribe(new string[] { "#" }, qos);
            }
        }

        private void Client_MqttMsgPublishReceived(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs e)
        {
            // The timestamp is the local time of receipt.
            NotifyClientIncomming(new DataEvent(Encoding.UTF8.GetString(e.Message), e.Topic, DateTime.Now));
        }

        public override void Send(string topic, string data)
        {
            client.Publish(topic, Encoding.UTF8.GetBytes(data));
            NotifyClientSending(new DataEvent(data, topic, DateTime.Now));
        }

        public override bool IsConnected
        {
            get { return client != null && client.IsConnected; }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Teardown errors are swallowed so the client is still cleared and the object
                    // marked disposed.
                    try
                    {
                        client.MqttMsgPublishReceived -= Client_MqttMsgPublishReceived;
                        client.Unsubscribe(new string[] { "#" });
                        client.Disconnect();
                    }
                    catch (Exception) { }
                }
                client = null;

                disposedValue = true;
            }
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
