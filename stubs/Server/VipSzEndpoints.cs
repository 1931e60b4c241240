// Stand-in for the shop server's member (vip) and expense (sz) side: members and their payments
// (HYJS 结算 pays off settlements, HYYF 预付 adds to the balance, HYTK 退款 takes from it), expenses,
// voiding them; plus the back-office stand-in (/api/admin/..., not called by the program) that changes
// employees, products, expense types and tenant config so that sync and MQTT have changes to carry, orders
// a tenant's wipe and (standing in for the phone) attaches a photo to a settlement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace RenlaDex.Server
{
    internal static class VipSzEndpoints
    {
        public class VipIn
        {
            public string Id { get; set; }
            public string VipName { get; set; }
            public string MobilePhone { get; set; }
            public string Telephone { get; set; }
            public string Tag { get; set; }
            public string Address { get; set; }
            public string Description { get; set; }
        }

        /// <summary>PostVipPay and PostSz (create and void).</summary>
        public class PayIn
        {
            public string Id { get; set; }
            public string VipId { get; set; }
            public string SzTypeId { get; set; }
            public string DocumentType { get; set; }
            public string PayModes { get; set; }
            public double? PayMoney { get; set; }
            public double? PayDiscountMoney { get; set; }
            public string Description { get; set; }
            public int? Bd { get; set; }
            public DateTime? CreatedTime { get; set; }
        }

        public static void Map(Api api)
        {
            api.On("GET", "/api/tenant/vips", true, r =>
            {
                var name = r.Q("vipName");
                var items = r.Tenant.Vips.Where(v => v.DelFlag == 0 && (name == null || v.VipName.Contains(name)));
                return Api.Page(r, items, v => v.CreatedTime, l => new Dictionary<string, object>
                {
                    ["vipCount"] = l.Count,
                    ["yfye"] = Store.Round(l.Sum(v => v.AccountBalance)),
                    ["ysqk"] = Store.Round(l.Sum(v => v.TotalNotPayMoney))
                });
            });

            api.On("POST", "/api/tenant/vips", true, r =>
            {
                var deny = Api.Deny(r, "vip_edit");
                if (deny != null)
                {
                    return deny;
                }
                var i = r.Body<VipIn>();
                var t = r.Tenant;
                if (string.IsNullOrWhiteSpace(i.VipName))
                {
                    return Env.Fail("param.000001", "请输入客户名称！");
                }
                if (t.Vips.Any(v => v.DelFlag == 0 && v.VipName == i.VipName && v.Id != i.Id))
                {
                    return Env.Fail("vip.000001", "客户名称已存在！");
                }
                var vip = i.Id == null ? null : t.Vips.FirstOrDefault(v => v.Id == i.Id && v.DelFlag == 0);
                if (i.Id != null && vip == null)
                {
                    return Api.NotFound("客户");
                }
                if (vip == null)
                {
                    int n = t.Vips.Count + 1;
                    vip = new Vip { Id = Store.NewId(), Px = n, VipCode = "V" + n.ToString("D4"), CreatedTime = Store.Now() };
                    t.Vips.Add(vip);
                }
                vip.VipName = i.VipName;
                vip.MobilePhone = i.MobilePhone;
                vip.Telephone = i.Telephone;
                vip.Tag = i.Tag;
                vip.Address = i.Address;
                vip.Description = i.Description;
                vip.Modified = Store.Now();
                r.Store.Push(t, null, i.Id == null ? 1 : 2, "Vip", vip);
                return Env.Ok(vip);
            });

            api.On("GET", "/api/tenant/vips/pay", true, r =>
            {
                string vipId = r.Q("vipId"), type = r.Q("documentType");
                int? state = r.QInt("state");
                var items = r.Tenant.Pays.Where(p => (vipId == null || p.VipId == vipId) && (type == null || p.DocumentType == type) && (state == null || p.State == state));
                return Api.Page(r, items, p => p.RecordedTime, l => new Dictionary<string, object>
                {
                    ["totalPayMoney"] = Store.Round(l.Sum(p => p.PayMoney ?? 0)),
                    ["totalPayDiscountMoney"] = Store.Round(l.Sum(p => p.PayDiscountMoney ?? 0))
                });
            });

            api.On("POST", "/api/tenant/vips/pay", true, r =>
            {
                var deny = Api.Deny(r, "vip_js");
                if (deny != null)
                {
                    return deny;
                }
                var i = r.Body<PayIn>();
                var t = r.Tenant;
                var vip = t.Vips.FirstOrDefault(v => v.Id == i.VipId && v.DelFlag == 0);
                if (vip == null)
                {
                    return Api.NotFound("客户");
                }
                if (!(i.PayMoney > 0) || (i.DocumentType != "HYJS" && i.DocumentType != "HYYF" && i.DocumentType != "HYTK"))
                {
                    return Env.Fail("param.000001", "请输入金额和单据类型！");
                }
                if (i.DocumentType == "HYTK" && vip.AccountBalance < i.PayMoney)
                {
                    return Env.Fail("vip.000002", "预付余额不足！");
                }
                var now = Store.Now();
                var pay = new VipPay
                {
                    Id = Store.NewId(),
                    PayCode = t.NextCode(i.DocumentType.Substring(2)),
                    VipId = vip.Id,
                    VipName = vip.VipName,
                    VipMobilePhone = vip.MobilePhone,
                    DocumentType = i.DocumentType,
                    PayModes = i.PayModes ?? "XJ",
                    PayMoney = i.PayMoney,
                    PayDiscountMoney = i.PayDiscountMoney,
                    Description = i.Description,
                    EmployeeName = r.Who.EmployeeName,
                    CreatedTime = now,
                    RecordedTime = i.Bd == 1 && i.CreatedTime != null ? i.CreatedTime : now
                };
                Apply(pay, vip, t, 1);
                t.Pays.Add(pay);
                vip.Modified = now;
                r.Store.Push(t, null, 2, "Vip", vip);
                return Env.Ok(pay);
            });

            api.On("DELETE", "/api/tenant/vips/pay", true, r =>
            {
                var deny = Api.Deny(r, "zf");
                if (deny != null)
                {
                    return deny;
                }
                var i = r.Body<PayIn>();
                var t = r.Tenant;
                var pay = t.Pays.FirstOrDefault(p => p.Id == i.Id);
                if (pay == null)
                {
                    return Api.NotFound("收付款单");
                }
                if (pay.State != 1)
                {
                    return Api.Stale(pay.State, null);
                }
                var vip = t.Vips.First(v => v.Id == pay.VipId);
                Apply(pay, vip, t, -1);
                pay.State = 0;
                pay.RejectedTime = Store.Now();
                pay.RejectedDesc = i.Description;
                vip.Modified = Store.Now();
                r.Store.Push(t, null, 2, "Vip", vip);
                return Env.Ok(pay);
            });

            api.On("GET", "/api/tenant/sz", true, r =>
            {
                string vipId = r.Q("vipId");
                int? state = r.QInt("state");
                var items = r.Tenant.Szs.Where(s => (vipId == null || s.VipId == vipId) && (state == null || s.State == state));
                return Api.Page(r, items, s => s.RecordedTime, l => new Dictionary<string, object> { ["totalPayMoney"] = Store.Round(l.Sum(s => s.PayMoney ?? 0)) });
            });

            api.On("POST", "/api/tenant/sz", true, r =>
            {
                var deny = Api.Deny(r, "vip_sz");
                if (deny != null)
                {
                    return deny;
                }
                var i = r.Body<PayIn>();
                var t = r.Tenant;
                var type = t.SzTypes.FirstOrDefault(x => x.Id == i.SzTypeId && x.DelFlag == 0);
                var vip = i.VipId == null ? null : t.Vips.FirstOrDefault(v => v.Id == i.VipId && v.DelFlag == 0);
                if (type == null || (i.VipId != null && vip == null))
                {
                    return Api.NotFound(type == null ? "支出类型" : "客户");
                }
                if (!(i.PayMoney > 0))
                {
                    return Env.Fail("param.000001", "请输入支出金额！");
                }
                var now = Store.Now();
                var sz = new SzOrder
                {
                    Id = Store.NewId(),
                    SzCode = t.NextCode("ZC"),
                    VipId = vip?.Id,
                    VipName = vip?.VipName,
                    SzTypeId = type.Id,
                    SzTypeName = type.SzTypeName,
                    PayMoney = i.PayMoney,
                    PayModes = i.PayModes ?? "XJ",
                    Description = i.Description,
                    EmployeeName = r.Who.EmployeeName,
                    CreatedTime = now,
                    RecordedTime = i.CreatedTime ?? now
                };
                t.Szs.Add(sz);
                return Env.Ok(sz);
            });

            api.On("DELETE", "/api/tenant/sz", true, r =>
            {
                var deny = Api.Deny(r, "zf");
                if (deny != null)
                {
                    return deny;
                }
                var i = r.Body<PayIn>();
                var sz = r.Tenant.Szs.FirstOrDefault(s => s.Id == i.Id);
                if (sz == null)
                {
                    return Api.NotFound("支出单");
                }
                if (sz.State != 1)
                {
                    return Api.Stale(sz.State, sz.BatchCode);
                }
                sz.State = 0;
                sz.RejectedTime = Store.Now();
                sz.RejectedDesc = i.Description;
                return Env.Ok(sz);
            });

            // Back-office stand-in: POST /api/admin/{employees|products|szTypes}?username=<tenant> with the entity
            // (same id = update), DELETE /api/admin/{kind}/{id}, POST /api/admin/config with {key: value},
            // POST /api/admin/clear (wipe), POST /api/admin/attachments?hs=<id or batch code> with the image bytes.
            api.On("POST", "/api/admin/{kind}", false, r => Admin(r, r.R("kind"), null));
            api.On("DELETE", "/api/admin/{kind}/{id}", false, r => Admin(r, r.R("kind"), r.R("id")));
            api.App.MapGet("/api/admin/files/{name}", (string name) =>
            {
                lock (api.Store)
                {
                    return api.Store.Files.TryGetValue(name, out var f) ? Results.Bytes(f.Data, f.Type) : Results.NotFound();
                }
            });
        }

        /// <summary>Books a payment (sign 1) or its void (sign -1) on the member; a settlement payment that clears the debt settles the open settlements.</summary>
        private static void Apply(VipPay pay, Vip vip, Tenant t, int sign)
        {
            double money = (pay.PayMoney ?? 0) * sign;
            if (pay.DocumentType == "HYJS")
            {
                vip.TotalNotPayMoney = Store.Round(vip.TotalNotPayMoney - money - (pay.PayDiscountMoney ?? 0) * sign);
                if (sign > 0 && vip.TotalNotPayMoney <= 0)
                {
                    pay.Settled = t.Hss.Where(h => h.VipKey == vip.Id && h.State == 1).ToList();
                    pay.Settled.ForEach(h => h.State = 6);
                }
                if (sign < 0)
                {
                    pay.Settled.Where(h => h.State == 6).ToList().ForEach(h => h.State = 1);
                }
            }
            else
            {
                vip.AccountBalance = Store.Round(vip.AccountBalance + (pay.DocumentType == "HYYF" ? money : -money));
            }
        }

        private static Env Admin(Req r, string kind, string deleteId)
        {
            var t = r.Store.Tenants.FirstOrDefault(x => x.Username == (r.Q("username") ?? x.Username));
            if (t == null)
            {
                return Api.NotFound("账号");
            }
            var now = Store.Now();
            if (kind == "config" && deleteId == null)
            {
                var config = r.Body<Dictionary<string, string>>();
                foreach (var pair in config)
                {
                    t.Config[pair.Key] = pair.Value;
                }
                t.ConfigModified = now;
                var payload = JsonSerializer.Serialize(new Dictionary<string, object> { ["TenantConfig"] = new[] { config } }, Json.Options);
                r.Store.Publish(t.OpenId + "-shb", payload);
                r.Store.Publish(t.OpenId + "-ghb", payload);
                return Env.Ok(t.Config);
            }
            if (kind == "clear" && deleteId == null)
            {
                r.Store.Sessions.Values.Where(s => s.Tenant == t).ToList().ForEach(s => s.Cleared = true);
                r.Store.Publish(t.OpenId + "-shb", "{\"Clear\":1}");
                r.Store.Publish(t.OpenId + "-ghb", "{\"Clear\":1}");
                return Env.Ok();
            }
            if (kind == "attachments" && deleteId == null)
            {
                var hs = t.Hss.FirstOrDefault(h => h.Id == r.Q("hs") || h.BatchCode == r.Q("hs"));
                if (hs == null)
                {
                    return Api.NotFound("核算单");
                }
                string name = Store.NewId();
                r.Store.Files[name] = (r.Ctx.Request.ContentType, r.Bytes);
                hs.AttachmentUrls.Add(new Dictionary<string, object> { ["index"] = hs.AttachmentUrls.Count + 1, ["url"] = r.Base + "/api/admin/files/" + name });
                return Env.Ok(hs.AttachmentUrls);
            }
            switch (kind)
            {
                case "employees":
                    return Upsert(r, t, "Employee", t.Employees, deleteId, x => x.Id, (x, m) =>
                    {
                        x.Modified = m;
                        if (x.EmployeeCode == "0000")
                        {
                            t.Password = x.Password;
                        }
                    }, x => x.DelFlag = 1);
                case "products":
                    return Upsert(r, t, "Product", t.Products, deleteId, x => x.Id, (x, m) => x.Modified = m, x => x.DelFlag = 1);
                case "szTypes":
                    return Upsert(r, t, "SzType", t.SzTypes, deleteId, x => x.Id, (x, m) => x.Modified = m, x => x.DelFlag = 1);
            }
            return Api.NotFound(kind);
        }

        /// <summary>Adds, replaces or marks deleted (delFlag 1, kept for sync) one entity, and pushes it to both desks.</summary>
        private static Env Upsert<T>(Req r, Tenant t, string entity, List<T> list, string deleteId, Func<T, string> id, Action<T, DateTime> touch, Action<T> delete) where T : class, new()
        {
            T item;
            int opt;
            if (deleteId != null)
            {
                item = list.FirstOrDefault(x => id(x) == deleteId);
                if (item == null)
                {
                    return Api.NotFound(entity);
                }
                delete(item);
                opt = 3;
            }
            else
            {
                item = r.Body<T>();
                if (id(item) == null)
                {
                    return Env.Fail("param.000001", "缺少 id！");
                }
                opt = list.RemoveAll(x => id(x) == id(item)) > 0 ? 2 : 1;
                list.Add(item);
            }
            touch(item, Store.Now());
            r.Store.Push(t, null, opt, entity, item);
            return Env.Ok(item);
        }
    }
}
