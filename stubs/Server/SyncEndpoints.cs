// Stand-in for the shop server's sync side: /tenant/sync-data returns what changed since lstmp for the
// items named in the Bellanix-Request-Items header (system parameters include the broker's mqtt_url),
// plus the open-lot lists of both desks.
using System.Collections.Generic;
using System.Linq;

namespace RenlaDex.Server
{
    internal static class SyncEndpoints
    {
        public static void Map(Api api)
        {
            api.On("GET", "/api/tenant/sync-data", true, r =>
            {
                long since = long.TryParse(r.Q("lstmp"), out var l) ? l : long.MinValue;
                bool Changed(System.DateTime time) => Store.Ms(time) >= since;
                var t = r.Tenant;
                var data = new Dictionary<string, object>();
                void Add<T>(string key, IEnumerable<T> items)
                {
                    var list = items.ToList();
                    if (list.Count > 0)
                    {
                        data[key] = list;
                    }
                }
                foreach (var item in r.Ctx.Request.Headers["Bellanix-Request-Items"].ToString().Split(',').Select(x => x.Trim()))
                {
                    switch (item)
                    {
                        case "Product":
                            Add(item, t.Products.Where(x => Changed(x.Modified)));
                            break;
                        case "Employee":
                            Add(item, t.Employees.Where(x => Changed(x.Modified)));
                            break;
                        case "Vip":
                            Add(item, t.Vips.Where(x => Changed(x.Modified)));
                            break;
                        case "SzType":
                            Add(item, t.SzTypes.Where(x => Changed(x.Modified)));
                            break;
                        case "TenantInfo":
                            if (Changed(t.InfoModified))
                            {
                                data[item] = t.Info();
                            }
                            break;
                        case "TenantConfig":
                            if (Changed(t.ConfigModified))
                            {
                                data[item] = t.Config;
                            }
                            break;
                        case "SystemParam":
                            if (Changed(r.Store.Started))
                            {
                                data[item] = new Dictionary<string, string>
                                {
                                    ["mqtt_url"] = "tcp://127.0.0.1:" + r.Store.MqttPort,
                                    ["mqtt_username"] = t.OpenId,
                                    ["mqtt_password"] = t.MqttPassword,
                                    ["upgrade_url"] = r.Base + "/api/platform/upgrade",
                                    ["announcement_url"] = r.Base + "/api/platform/announcements",
                                    ["announcement_count_url"] = r.Base + "/api/platform/announcements/count",
                                    ["client_ip_url"] = r.Base + "/api/platform/client-ip",
                                    ["window_background"] = "A1"
                                };
                            }
                            break;
                    }
                }
                return Env.Ok(data);
            });

            api.On("GET", "/api/tenant/sh/d/1-2-3", true, r => Open(r, "sh", 1, 2, 3));

            // gh: the desk's open tickets, waiting to be weighed (1), paid (3) or settled (4)
            api.On("GET", "/api/tenant/gh/dcz", true, r => Open(r, "gh", 1, 3, 4));
        }

        private static Env Open(Req r, string desk, params int[] states)
        {
            var list = r.Tenant.Orders.Where(o => o.Desk == desk && states.Contains(o.State ?? -1));
            return Env.Ok((r.Q("sortType") == "asc" ? list.OrderBy(o => o.CreatedTime) : list.OrderByDescending(o => o.CreatedTime)).ToList());
        }
    }
}
