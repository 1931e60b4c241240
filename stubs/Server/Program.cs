// Stand-in for the shop's server and its MQTT broker, for RenlaDex and its tests.
// Run:    dotnet run --project stubs/Server -- <httpPort> [mqttPort] [seedPath]
//         HTTP on http://127.0.0.1:<httpPort> (default 5080), paths under /api as ByHttpClient builds them;
//         MQTT broker on 127.0.0.1:<mqttPort> (default httpPort + 1); seed defaults to seed.json beside the program.
//         Point the program at it with config.xml <url>http://127.0.0.1:5080</url>.
// Tests:  await using var server = await StandInServer.StartAsync(0, 0);   // 0 = any free loopback port
//         server.BaseUrl, server.MqttPort, server.ExpireTokens().
// Every answer is the Result<T> envelope {code, message, data, sysTime, others}: code "1" = ok, camelCase,
// nulls left out, times "yyyy-MM-dd HH:mm:ss". SMS codes and QR tickets are printed to the console.
// Stand-ins for the server's other users (not called by the program), besides the phone's QR confirm:
//   the back office's wipe order    POST /api/admin/clear?username=  publishes {"Clear":1} on the tenant's topics;
//                                   its tokens then answer account_clear.000001 until it logs in again
//   the phone's settlement photo    POST /api/admin/attachments?username=&hs=<settlement id or batch code>, body =
//                                   the image bytes; served at GET /api/admin/files/{name}, the URL it adds to attachmentUrls
// seed.json's second tenant renla02 (phone 13800000002) has no password: its first SMS login asks for one (login.100001).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace RenlaDex.Server
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            int httpPort = args.Length > 0 ? int.Parse(args[0]) : 5080;
            int mqttPort = args.Length > 1 ? int.Parse(args[1]) : httpPort + 1;
            await using (var server = await StandInServer.StartAsync(httpPort, mqttPort, args.Length > 2 ? args[2] : null))
            {
                Console.WriteLine("Stand-in server on " + server.BaseUrl + ", MQTT broker on " + server.MqttUrl + " (Ctrl+C stops)");
                await server.WaitForShutdownAsync();
            }
        }
    }

    /// <summary>Starts the stand-in in this process: the HTTP API and the MQTT broker, both on 127.0.0.1.</summary>
    public static class StandInServer
    {
        /// <param name="httpPort">HTTP port; 0 picks a free one.</param>
        /// <param name="mqttPort">MQTT port; 0 picks a free one.</param>
        /// <param name="seedPath">seed file; null = seed.json beside the assembly.</param>
        public static async Task<RunningServer> StartAsync(int httpPort, int mqttPort, string seedPath = null)
        {
            var store = Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            if (mqttPort == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                mqttPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            store.MqttPort = mqttPort;
            var broker = await Broker.StartAsync(mqttPort, store);
            store.Publish = broker.Publish;

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(StandInServer).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, httpPort));
            var app = builder.Build();
            var api = new Api(app, store);
            LoginEndpoints.Map(api);
            SyncEndpoints.Map(api);
            OrderEndpoints.Map(api);
            VipSzEndpoints.Map(api);
            await app.StartAsync();
            return new RunningServer(app, broker, store, new Uri(app.Urls.First()).Port, mqttPort);
        }
    }

    /// <summary>A started stand-in; disposing it stops the HTTP server and the broker.</summary>
    public sealed class RunningServer : IAsyncDisposable, IDisposable
    {
        private readonly WebApplication _app;
        private readonly Broker _broker;
        private readonly Store _store;

        internal RunningServer(WebApplication app, Broker broker, Store store, int httpPort, int mqttPort)
        {
            _app = app;
            _broker = broker;
            _store = store;
            HttpPort = httpPort;
            MqttPort = mqttPort;
        }

        public int HttpPort { get; }

        public int MqttPort { get; }

        /// <summary>What config.xml &lt;url&gt; holds, e.g. http://127.0.0.1:5080 (no /api).</summary>
        public string BaseUrl => "http://127.0.0.1:" + HttpPort;

        /// <summary>The mqtt_url the sync data carries.</summary>
        public string MqttUrl => "tcp://127.0.0.1:" + MqttPort;

        /// <summary>Completes when the host is asked to stop (Ctrl+C or SIGTERM).</summary>
        public Task WaitForShutdownAsync()
        {
            return _app.WaitForShutdownAsync();
        }

        /// <summary>Every token issued so far becomes expired: the next request with one gets login.000000.</summary>
        public void ExpireTokens()
        {
            lock (_store)
            {
                _store.Sessions.Clear();
            }
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
            await _broker.DisposeAsync();
        }

        public void Dispose()
        {
            DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }

    internal static class Json
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        public static readonly JsonSerializerOptions Options = Make();

        private static JsonSerializerOptions Make()
        {
            var o = new JsonSerializerOptions(JsonSerializerDefaults.Web)
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            o.Converters.Add(new DateConverter());
            return o;
        }

        private sealed class DateConverter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                return DateTime.Parse(reader.GetString(), CultureInfo.InvariantCulture);
            }

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
            {
                writer.WriteStringValue(value.ToString(DateFormat, CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>The Result&lt;T&gt; envelope.</summary>
    internal class Env
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
        public string SysTime { get; set; }
        public Dictionary<string, object> Others { get; set; }

        /// <summary>Sent as the `token` response header (logins).</summary>
        [JsonIgnore]
        public string Token { get; set; }

        public static Env Ok(object data = null, Dictionary<string, object> others = null)
        {
            return new Env { Code = "1", Message = "操作成功", Data = data, Others = others };
        }

        public static Env Fail(string code, string message, Dictionary<string, object> others = null)
        {
            return new Env { Code = code, Message = message, Others = others };
        }
    }

    /// <summary>One request as the handlers see it: the session of its token, its query, route values and body.</summary>
    internal sealed class Req
    {
        public HttpContext Ctx;
        public Store Store;
        public Session S;
        public string Raw;
        public byte[] Bytes;

        public Tenant Tenant => S?.Tenant;

        /// <summary>The employee behind the token (admin 0000 for a tenant login).</summary>
        public Employee Who => S?.Employee;

        public string Base => Ctx.Request.Scheme + "://" + Ctx.Request.Host;

        public TBody Body<TBody>() where TBody : class, new()
        {
            return string.IsNullOrWhiteSpace(Raw) ? new TBody() : JsonSerializer.Deserialize<TBody>(Raw, Json.Options) ?? new TBody();
        }

        public string Q(string key)
        {
            var v = Ctx.Request.Query[key].ToString();
            return v.Length == 0 ? null : v;
        }

        public int? QInt(string key)
        {
            return int.TryParse(Q(key), out var v) ? v : null;
        }

        public string R(string key)
        {
            return Ctx.Request.RouteValues[key]?.ToString();
        }
    }

    internal delegate Env Handler(Req r);

    internal sealed class Api
    {
        public readonly WebApplication App;
        public readonly Store Store;

        public Api(WebApplication app, Store store)
        {
            App = app;
            Store = store;
        }

        /// <summary>Maps one endpoint. With auth, a request without a live token gets login.000000, a wiped tenant's old one
        /// account_clear.000001. Handlers run one at a time.</summary>
        public void On(string method, string pattern, bool auth, Handler handler)
        {
            App.MapMethods(pattern, new[] { method }, (RequestDelegate)(async ctx =>
            {
                var body = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(body);
                body.Position = 0;
                var r = new Req { Ctx = ctx, Store = Store, Bytes = body.ToArray(), Raw = new StreamReader(body).ReadToEnd() };
                Env env;
                lock (Store)
                {
                    r.S = Store.SessionOf(ctx.Request.Headers["token"].FirstOrDefault());
                    try
                    {
                        env = auth && r.S == null ? Env.Fail("login.000000", "登录已过期  请重新登录！")
                            : auth && r.S.Cleared ? Env.Fail("account_clear.000001", "账户已清空  请重新登录！") : handler(r);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[error] " + method + " " + ctx.Request.Path + ": " + e.Message);
                        env = Env.Fail("9999", "请求有误：" + e.Message);
                    }
                }
                env.SysTime = Store.Now().ToString(Json.DateFormat);
                if (env.Token != null)
                {
                    ctx.Response.Headers["token"] = env.Token;
                }
                await ctx.Response.WriteAsJsonAsync(env, Json.Options);
            }));
        }

        /// <summary>Null when the employee may do it (admin 0000 may do all), else the refusal.</summary>
        public static Env Deny(Req r, string permission)
        {
            var e = r.Who;
            if (e.EmployeeCode == "0000" || ("," + e.Permission + ",").Contains("," + permission + ","))
            {
                return null;
            }
            return Env.Fail("permission.000001", "您没有该操作的权限！");
        }

        /// <summary>The document changed elsewhere: the program takes others.state / others.batchCode.</summary>
        public static Env Stale(int? state, string batchCode)
        {
            return Env.Fail("sync.000001", "单据状态已变更  请刷新后重试！", new Dictionary<string, object> { ["state"] = state, ["batchCode"] = batchCode });
        }

        public static Env NotFound(string what)
        {
            return Env.Fail("data.000001", what + "不存在！");
        }

        /// <summary>One page (pageNum from 1, pageSize default 20) of a list, newest first unless sortType=asc;
        /// others carries count, pageNum, pageSize and the totals over the whole list.</summary>
        public static Env Page<T>(Req r, IEnumerable<T> items, Func<T, DateTime?> time, Func<List<T>, Dictionary<string, object>> totals)
        {
            var list = r.Q("sortType") == "asc" ? items.OrderBy(time).ToList() : items.OrderByDescending(time).ToList();
            int num = Math.Max(1, r.QInt("pageNum") ?? 1), size = Math.Max(1, r.QInt("pageSize") ?? 20);
            var others = totals(list);
            others["count"] = list.Count;
            others["pageNum"] = num;
            others["pageSize"] = size;
            return Env.Ok(list.Skip((num - 1) * size).Take(size).ToList(), others);
        }
    }
}
