// Stand-in for the M2Mqtt package, which is not served here: the members that Mqtt.cs calls,
// each a blocking call onto MQTTnet's async client.
using MQTTnet;
using MQTTnet.Protocol;
using System;
using System.Buffers;
using System.Threading.Tasks;

namespace uPLibrary.Networking.M2Mqtt
{
    public enum MqttSslProtocols
    {
        None
    }

    public class MqttClient
    {
        private readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();
        private readonly MqttClientOptionsBuilder options = new();

        public event EventHandler<Messages.MqttMsgPublishEventArgs> MqttMsgPublishReceived;

        // Mqtt.cs never asks for TLS.
        public MqttClient(string host, int port, bool secure, object caCert, object clientCert, MqttSslProtocols sslProtocol)
        {
            // The secure flag, both certificates and the SSL protocol are ignored here, so the
            // link is always plain TCP, unlike M2Mqtt, which opens a TLS stream when secure is
            // true.
            options.WithTcpServer(host, port);
            client.ApplicationMessageReceivedAsync += e =>
            {
                MqttMsgPublishReceived?.Invoke(this, new Messages.MqttMsgPublishEventArgs(e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray()));
                return Task.CompletedTask;
            };
        }

        public bool IsConnected
        {
            get { return client.IsConnected; }
        }

        // A refused login or an unreachable broker throws.
        public void Connect(string clientId)
        {
            client.ConnectAsync(options.WithClientId(clientId).Build()).GetAwaiter().GetResult();
        }

        public void Connect(string clientId, string user, string pass)
        {
            options.WithCredentials(user, pass);
            Connect(clientId);
        }

        public void Subscribe(string[] topics, byte[] qosLevels)
        {
            for (int i = 0; i < topics.Length; i++)
            {
                client.SubscribeAsync(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]).GetAwaiter().GetResult();
            }
        }

        public void Unsubscribe(string[] topics)
        {
            foreach (string topic in topics)
            {
                client.UnsubscribeAsync(topic).GetAwaiter().GetResult();
            }
        }

        public void Publish(string topic, byte[] message)
        {
            client.PublishBinaryAsync(topic, message).GetAwaiter().GetResult();
        }

        public void Disconnect()
        {
            client.DisconnectAsync().GetAwaiter().GetResult();
        }
    }

    namespace Messages
    {
        public class MqttMsgPublishEventArgs(string topic, byte[] message) : EventArgs
        {
            public string Topic { get; } = topic;

            public byte[] Message { get; } = message;
        }
    }
}
