// Stand-in for the shop's MQTT broker: MQTTnet server on 127.0.0.1. A client logs in with its tenant's
// mqtt_username (open id) and mqtt_password from the sync data; the stand-in publishes on
// {tenant_open_id}-shb / {tenant_open_id}-ghb, the program's clients only subscribe.
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace RenlaDex.Server
{
    internal sealed class Broker : IAsyncDisposable
    {
        private readonly MqttServer _server;

        private Broker(MqttServer server)
        {
            _server = server;
        }

        public static async Task<Broker> StartAsync(int port, Store store)
        {
            var options = new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointBoundIPV6Address(IPAddress.IPv6Loopback)
                .WithDefaultEndpointPort(port)
                .Build();
            var server = new MqttServerFactory().CreateMqttServer(options);
            server.ValidatingConnectionAsync += e =>
            {
                lock (store)
                {
                    if (!store.Tenants.Any(t => t.OpenId == e.UserName && t.MqttPassword == e.Password))
                    {
                        e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                    }
                }
                return Task.CompletedTask;
            };
            await server.StartAsync();
            return new Broker(server);
        }

        public void Publish(string topic, string payload)
        {
            var message = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).Build();
            _ = _server.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = "stand-in" }, CancellationToken.None);
        }

        public async ValueTask DisposeAsync()
        {
            await _server.StopAsync(new MqttServerStopOptions());
            _server.Dispose();
        }
    }
}
