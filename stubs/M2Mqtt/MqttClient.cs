// Stand-in for the M2Mqtt client (uPLibrary.Networking.M2Mqtt), which no registry serves.
// Only the members RenlaDex calls; the work is handed on to the MQTTnet client.
using System;
using System.Buffers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// Only None is defined here, while the M2Mqtt enum also lists SSL and TLS versions.
    /// </summary>
    public enum MqttSslProtocols
    {
        None
    }

    public class MqttClient
    {
        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

        public delegate void ConnectionClosedEventHandler(object sender, EventArgs e);

        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        public event ConnectionClosedEventHandler ConnectionClosed;

        private readonly string _host;
        private readonly int _port;
        private readonly IMqttClient _client;

        /// <summary>
        /// secure, both certificates and sslProtocol are ignored and the connection is always plain
        /// TCP. M2Mqtt opens a TLS connection when secure is true.
        /// </summary>
        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert,
            X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            _host = brokerHostName;
            _port = brokerPort;
            _client = new MqttClientFactory().CreateMqttClient();
            _client.ApplicationMessageReceivedAsync += args =>
            {
                var message = args.ApplicationMessage;
                MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(message.Topic,
                    message.Payload.ToArray()));
                return Task.CompletedTask;
            };
            _client.DisconnectedAsync += args =>
            {
                if (args.ClientWasConnected)
                {
                    ConnectionClosed?.Invoke(this, EventArgs.Empty);
                }
                return Task.CompletedTask;
            };
        }

        public bool IsConnected => _client.IsConnected;

        public byte Connect(string clientId, string username, string password)
        {
            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(_host, _port)
                .WithClientId(clientId)
                .WithCredentials(username, password)
                .WithProtocolVersion(MQTTnet.Formatter.MqttProtocolVersion.V311)
                .Build();
            var result = _client.ConnectAsync(options).GetAwaiter().GetResult();
            return (byte)result.ResultCode;
        }

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            var builder = new MqttClientSubscribeOptionsBuilder();
            for (int i = 0; i < topics.Length; i++)
            {
                var qos = (MqttQualityOfServiceLevel)(i < qosLevels.Length ? qosLevels[i] : qosLevels[qosLevels.Length - 1]);
                builder.WithTopicFilter(topics[i], qos);
            }
            var result = _client.SubscribeAsync(builder.Build()).GetAwaiter().GetResult();
            return result.PacketIdentifier;
        }

        public void Disconnect()
        {
            _client.DisconnectAsync().GetAwaiter().GetResult();
        }
    }
}

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; }

        public byte[] Message { get; }
    }
}
