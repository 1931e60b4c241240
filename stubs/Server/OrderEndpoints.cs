// Stand-in for the shop server's order side of both desks: sh (代收) 采集 → 毛重 → 称重 → 付款, gh (代购)
// 开单 → 称重 → 付款; changing the buyer, editing a weighing, voiding, settlements (核算) of a member's
// orders with expenses, the modification histories (.../u/history) and the paged document lists.
// A request that meets a document in another state gets sync.000001 with others.state / others.batchCode.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RenlaDex.Server
{
    internal static class OrderEndpoints
    {
        /// <summary>PostShCj / PostGhKd / PostShCz / PostGhCz / PostShFk / PostGhFk and the buyer-change body.</summary>
        public class OrderIn
        {
            public string Id { get; set; }
            public string Uid { get; set; }
            public string CjUid { get; set; }
            public string KdUid { get; set; }
            public string CzUid { get; set; }
            public string VipId { get; set; }
            public string ProductId { get; set; }
            public string CarNo { get; set; }
            public string Seller { get; set; }
            public double? Price { get; set; }
            public double? WeightMinusRatio { get; set; }
            public double? GrossWeight { get; set; }
            public double? TareWeight { get; set; }
            public double? Weight { get; set; }
            public double? Money { get; set; }
            public double? HandingCostUnitFee { get; set; }
            public double? PayMoney { get; set; }
            public double? PayDiscountMoney { get; set; }
            public string PayModes { get; set; }
            public string CjDesc { get; set; }
            public string KdDesc { get; set; }
            public string Description { get; set; }
        }

        /// <summary>PostHs of either desk: gh names orders in productList[].czId, sh in shIds or by productList[].productId.</summary>
        public class HsIn
        {
            public string Id { get; set; }
            public string VipId { get; set; }
            public int? HsMode { get; set; }
            public double? DsMoney { get; set; }
            public string CarNo { get; set; }
            public string CarPhone { get; set; }
            public string Receiver { get; set; }
            public string ReceiverPhone { get; set; }
            public double? TransportUnitFee { get; set; }
            public string Description { get; set; }
            public List<string> ShIds { get; set; }
            public List<HsLineIn> ProductList { get; set; }
            public List<HsLineIn> SzList { get; set; }
        }

        public class HsLineIn
        {
            public string CzId { get; set; }
            public string ProductId { get; set; }
            public string SzId { get; set; }
            public double? DsUnitMoney { get; set; }
        }

        public static void Map(Api api)
        {
            foreach (var desk in new[] { "sh", "gh" })
            {
                string open = desk == "sh" ? "cj" : "kd";
                api.On("POST", "/api/tenant/" + desk + "/" + open, true, r => Create(r, desk));
                api.On("POST", "/api/tenant/" + desk + "/cz", true, r => Weigh(r, desk));
                api.On("PUT", "/api/tenant/" + desk + "/cz", true, r => Modify(r, desk));
                api.On("PATCH", "/api/tenant/" + desk + "/" + open + "/vip", true, r => ChangeVip(r, desk));
                api.On("POST", "/api/tenant/" + desk + "/fk", true, r => Pay(r, desk));
                api.On("DELETE", "/api/tenant/" + desk + "/fk", true, r => VoidPay(r, desk));
                api.On("POST", "/api/tenant/" + desk + "/hs", true, r => Settle(r, desk));
                api.On("DELETE", "/api/tenant/" + desk + "/hs", true, r => VoidSettle(r, desk));
                api.On("GET", "/api/tenant/" + desk + "/hs", true, r => SettleList(r, desk));
                api.On("GET", "/api/tenant/" + desk + "/" + open + "/{uid}/u/history", true, r => History(r, desk, open));
                api.On("GET", "/api/tenant/" + desk + "/cz/{uid}/u/history", true, r => History(r, desk, "cz"));
                api.On("GET", "/api/tenant/" + desk + "/" + open + "/vip/{uid}/u/history", true, r => History(r, desk, "vip"));
                foreach (var kind in new[] { open, "cz", "fk", "dfk", "dhs" })
                {
                    api.On("GET", "/api/tenant/" + desk + "/" + kind, true, r => List(r, desk, kind));
                }
            }
            api.On("POST", "/api/tenant/sh/cz/gross", true, Gross);
            api.On("GET", "/api/tenant/sh/gw/{uid}/u/history", true, r => History(r, "sh", "gw"));
            api.On("DELETE", "/api/tenant/gh/cz", true, r => VoidGh(r, "cz", 3));
            api.On("DELETE", "/api/tenant/gh/kd", true, r => VoidGh(r, "kd", 1));
        }

        private static Order Find(Req r, string desk, string id)
        {
            return r.Tenant.Orders.FirstOrDefault(o => o.Desk == desk && o.Has(id));
        }

        private static Env Stale(Order o)
        {
            return Api.Stale(o.State, o.BatchCode);
        }

        private static void Push(Req r, Order o, int opt)
        {
            r.Store.Push(r.Tenant, o.Desk, opt, o.Desk == "sh" ? "Cj" : "Kd", o);
        }

        private static bool SetVip(Req r, Order o, string vipId)
        {
            var vip = r.Tenant.Vips.FirstOrDefault(v => v.Id == vipId && v.DelFlag == 0);
            if (vip == null)
            {
                return false;
            }
            var today = Store.Now().Date;
            o.VipId = vip.Id;
            o.VipCode = vip.VipCode;
            o.VipName = vip.VipName;
            o.VipPx = r.Tenant.Orders.Count(x => x != o && x.Desk == o.Desk && x.VipId == vip.Id && x.CreatedTime?.Date == today) + 1;
            return true;
        }

        /// <summary>Weight of a weighing or its edit: sh deducts the moisture ratio (%) and charges the handling fee per unit.</summary>
        private static void Weighed(Req r, Order o, double weight, double? money, string description)
        {
            o.Weight = weight;
            if (o.Desk == "sh")
            {
                var ratio = o.WeightMinusRatio ?? 0;
                o.MinusWeight = ratio > 0 ? Store.Round(weight * ratio * 0.01) : null;
                o.NetWeight = Store.Round(weight - (o.MinusWeight ?? 0));
                // the unit fee is per tonne, as the desk shows it (PageCzInfo.CalculateHandingFee)
                o.HandingCost = o.HandingCostUnitFee > 0 ? Store.Round(weight / 1000 * o.HandingCostUnitFee.Value) : null;
            }
            o.Money = money ?? Store.Round((o.Price ?? 0) * (o.NetWeight ?? weight));
            o.CzDesc = description;
            if (o.CzUid == null)
            {
                o.CzUid = Store.NewId();
                o.CzTime = Store.Now();
                o.State = 3;
            }
            else
            {
                o.ModifiedTime = Store.Now();
            }
            o.Note("cz", r.Who);
        }

        private static Env Create(Req r, string desk)
        {
            var deny = Api.Deny(r, desk == "sh" ? "cj" : "kd");
            if (deny != null)
            {
                return deny;
            }
            var i = r.Body<OrderIn>();
            var t = r.Tenant;
            var old = i.Uid == null ? null : t.Orders.FirstOrDefault(x => x.Desk == desk && x.OpenUid == i.Uid);
            if (old != null)
            {
                return Env.Ok(old);
            }
            var now = Store.Now();
            var o = new Order
            {
                Desk = desk,
                Key = Store.NewId(),
                OpenUid = i.Uid ?? Store.NewId(),
                OpenDesc = i.Description,
                Px = t.Orders.Count(x => x.Desk == desk && x.CreatedTime?.Date == now.Date) + 1,
                State = 1,
                CarNo = i.CarNo,
                Seller = i.Seller,
                Price = i.Price,
                WeightMinusRatio = desk == "sh" ? i.WeightMinusRatio : null,
                TareWeight = desk == "gh" ? i.TareWeight : null,
                IsGross = desk == "gh" ? i.Weight == null : !string.IsNullOrWhiteSpace(i.CarNo),
                // sh: a lot that comes by car is weighed gross and tare, any other by quantity (CzWindow reads it before weighing)
                CzMode = desk == "sh" ? (string.IsNullOrWhiteSpace(i.CarNo) ? 2 : 1) : null,
                EmployeeCode = r.Who.EmployeeCode,
                EmployeeName = r.Who.EmployeeName,
                CreatedTime = now
            };
            if (i.ProductId != null)
            {
                var p = t.Products.FirstOrDefault(x => x.Id == i.ProductId && x.DelFlag == 0);
                if (p == null)
                {
                    return Api.NotFound("产品");
                }
                o.ProductId = p.Id;
                o.ProductName = p.ProductName;
            }
            if (i.VipId != null && !SetVip(r, o, i.VipId))
            {
                return Api.NotFound("客户");
            }
            t.Orders.Add(o);
            o.Note(desk == "sh" ? "cj" : "kd", r.Who);
            if (desk == "gh" && i.Weight > 0)
            {
                // quantity mode: the ticket is weighed as it is opened
                Weighed(r, o, i.Weight.Value, i.Money, null);
            }
            Push(r, o, 1);
            return Env.Ok(o);
        }

        private static Env Gross(Req r)
        {
            var deny = Api.Deny(r, "cz");
            if (deny != null)
            {
                return deny;
            }
            var i = r.Body<OrderIn>();
            var o = Find(r, "sh", i.Uid ?? i.CjUid);
            if (o == null)
            {
                return Api.NotFound("单据");
            }
            if (o.State != 1 && o.State != 2)
            {
                return Stale(o);
            }
            if (!(i.GrossWeight > 0))
            {
                return Env.Fail("param.000001", "请输入毛重！");
            }
            o.GrossWeight = i.GrossWeight;
            o.CzDesc = i.Description;
            o.State = 2;
            o.Note("gw", r.Who);
            Push(r, o, 2);
            return Env.Ok(o);
        }

        private static Env Weigh(Req r, string desk)
        {
            var deny = Api.Deny(r, "cz");
            if (deny != null)
            {
                return deny;
            }
            var i = r.Body<OrderIn>();
            var o = Find(r, desk, (desk == "sh" ? i.CjUid : i.KdUid) ?? i.Uid);
            if (o == null)
            {
                return Api.NotFound("单据");
            }
            if (o.State != 1 && o.State != 2)
            {
                return Stale(o);
            }
            double weight;
            if (desk == "gh" || i.TareWeight != null)
            {
                double gross = i.GrossWeight ?? o.GrossWeight ?? 0, tare = (desk == "gh" ? o.TareWeight : i.TareWeight) ?? 0;
                if (gross <= tare)
                {
                    return Env.Fail("param.000001", "毛重须大于皮重！");
                }
                o.GrossWeight = gross;
                o.TareWeight = tare;
                weight = Store.Round(gross - tare);
            }
            else if (i.Weight > 0)
            {
                weight = i.Weight.Value;
            }
            else
            {
                return Env.Fail("param.000001", "请输入重量！");
            }
            if (desk == "sh")
            {
                o.CzMode = i.TareWeight != null ? 1 : 2;
                o.IsGross = i.TareWeight != null;
                o.HandingCostUnitFee = i.HandingCostUnitFee;
            }
            Weighed(r, o, weight, i.Money, i.Description);
            Push(r, o, 2);
            return Env.Ok(o);
        }

        private static Env Modify(Req r, string desk)
        {
            var deny = Api.Deny(r, "order_edit");
            if (deny != null)
            {
                return deny;
            }
            var i = r.Body<OrderIn>();
            var o = Find(r, desk, i.Uid ?? i.CzUid);
            if (o == null)
            {
                return Api.NotFound("单据");
            }
            if (o.State != 3)
            {
                return Stale(o);
            }
            double? gross = i.GrossWeight ?? o.GrossWeight, tare = i.TareWeight ?? o.TareWeight;
            double weight = i.Weight ?? (i.GrossWeight != null || i.TareWeight != null ? Store.Round((gross ?? 0) - (tare ?? 0)) : o.Weight ?? 0);
            if (weight <= 0)
            {
                return Env.Fail("param.000001", "重量不正确！");
            }
            var openDesc = desk == "sh" ? i.CjDesc : i.KdDesc;
            bool openChanged = (i.Price != null && i.Price != o.Price)
                || (desk == "sh" && i.WeightMinusRatio != null && i.WeightMinusRatio != o.WeightMinusRatio)
                || (desk == "gh" && i.TareWeight != null && i.TareWeight != o.TareWeight)
                || (openDesc != null && openDesc != o.OpenDesc);
            o.Price = i.Price ?? o.Price;
            o.WeightMinusRatio = desk == "sh" ? i.WeightMinusRatio ?? o.WeightMinusRatio : null;
            o.OpenDesc = openDesc ?? o.OpenDesc;
            if (i.Weight == null && (i.GrossWeight != null || i.TareWeight != null))
            {
                o.GrossWeight = gross;
                o.TareWeight = tare;
            }
            if (openChanged)
            {
                o.OpenModified = Store.Now();
                o.Note(desk == "sh" ? "cj" : "kd", r.Who);
            }
            Weighed(r, o, weight, i.Money, i.Description ?? o.CzDesc);
            Push(r, o, 2);
            return Env.Ok(o);
        }

        private static Env ChangeVip(Req r, string desk)
        {
            var i = r.Body<OrderIn>();
            var o = Find(r, desk, i.Uid ?? (desk == "sh" ? i.CjUid : i.KdUid));
            if (o == null)
            {
                return Api.NotFound("单据");
            }
            if (o.State == 0 || o.State == 5 || o.BatchCode != null)
            {
                return Stale(o);
            }
            if (!SetVip(r, o, i.VipId))
            {
                return Api.NotFound("客户");
            }
            o.VipModifiedTime = Store.Now();
            o.Note("vip", r.Who);
            Push(r, o, 2);
            return Env.Ok(o);
        }

        private static Env Pay(Req r, string desk)
        {
            var deny = Api.Deny(r, "fk");
            if (deny != null)
            {
                return deny;
            }
            var i = r.Body<OrderIn>();
            var o = Find(r, desk, i.CzUid ?? i.Uid);
            if (o == null)
            {
                return Api.NotFound("单据");
            }
            if (o.State != 3)
            {
                return Stale(o);
            }
            o.PayMoney = i.PayMoney ?? o.Money;
            o.PayDiscountMoney = i.PayDiscountMoney;
            o.PayModes = i.PayModes ?? "XJ";
            o.FkDesc = i.Description;
            o.FkId = Store.NewId();
            o.FkTime = Store.Now();
            o.State = 4;
            Push(r, o, 2);
            return Env.Ok(o);
        }

        private static Env VoidPay(Req r, string desk)
        {
            var deny = Api.Deny(r, "zf");
            if (deny != null)
            {
                return deny;
            }
            var i = r.Body<OrderIn>();
            var o = i.Id == null ? null : r.Tenant.Orders.FirstOrDefault(x => x.Desk == desk && x.FkId == i.Id);
            if (o == null)
            {
                return r.Tenant.Orders.Any(x => x.Desk == desk && x.VoidedFk.Contains(i.Id)) ? Api.Stale(0, null) : Api.NotFound("付款单");
            }
            if (o.State != 4)
            {
                return Stale(o);
            }
            var voided = JsonSerializer.SerializeToNode(o, Json.Options).AsObject();
            voided["state"] = 0;
            voided["rejectedTime"] = Store.Now().ToString(Json.DateFormat);
            voided["rejectedDesc"] = i.Description;
            o.VoidedFk.Add(o.FkId);
            o.FkId = null;
            o.FkTime = null;
            o.PayMoney = o.PayDiscountMoney = null;
            o.PayModes = o.FkDesc = null;
            o.State = 3;
            Push(r, o, 2);
            return Env.Ok(voided);
        }

        /// <summary>gh: voiding a ticket that waits to be weighed (kd, state 1), or its weighing (cz, state 3), which voids the whole ticket.</summary>
        private static Env VoidGh(Req r, string kind, int state)
        {
            var deny = Api.Deny(r, "zf");
            if (deny != null)
            {
                return deny;
            }
            var i = r.Body<OrderIn>();
            var o = Find(r, "gh", kind == "kd" ? i.Uid ?? i.KdUid : i.Uid);
            if (o == null)
            {
                return Api.NotFound("单据");
            }
            if (o.State != state)
            {
                return Stale(o);
            }
            o.State = 0;
            o.RejectedTime = Store.Now();
            o.RejectedDesc = i.Description;
            o.Note(kind, r.Who);
            Push(r, o, 2);
            return Env.Ok(o);
        }

        private static Env Settle(Req r, string desk)
        {
            var deny = Api.Deny(r, "vip_hs");
            if (deny != null)
            {
                return deny;
            }
            var i = r.Body<HsIn>();
            var t = r.Tenant;
            var vip = t.Vips.FirstOrDefault(v => v.Id == i.VipId && v.DelFlag == 0);
            if (vip == null)
            {
                return Api.NotFound("客户");
            }
            var lines = i.ProductList ?? new List<HsLineIn>();
            var ids = (i.ShIds ?? new List<string>()).Concat(lines.Where(x => x.CzId != null).Select(x => x.CzId)).Distinct().ToList();
            var orders = new List<Order>();
            foreach (var id in ids)
            {
                var o = Find(r, desk, id);
                if (o == null)
                {
                    return Api.NotFound("单据");
                }
                if (!orders.Contains(o))
                {
                    orders.Add(o);
                }
            }
            if (ids.Count == 0)
            {
                var products = lines.Select(x => x.ProductId).ToList();
                orders = t.Orders.Where(o => o.Desk == desk && o.VipId == vip.Id && (o.State == 3 || o.State == 4) && o.BatchCode == null && products.Contains(o.ProductId)).ToList();
            }
            if (orders.Count == 0)
            {
                return Env.Fail("hs.000001", "没有可核算的单据！");
            }
            var stale = orders.FirstOrDefault(o => o.VipId != vip.Id || (o.State != 3 && o.State != 4) || o.BatchCode != null);
            if (stale != null)
            {
                return Stale(stale);
            }
            var szs = new List<SzOrder>();
            foreach (var line in i.SzList ?? new List<HsLineIn>())
            {
                var sz = t.Szs.FirstOrDefault(x => x.Id == line.SzId);
                if (sz == null)
                {
                    return Api.NotFound("支出单");
                }
                if (sz.State != 1)
                {
                    return Api.Stale(sz.State, sz.BatchCode);
                }
                szs.Add(sz);
            }

            bool jin = t.Config.TryGetValue("PRODUCT_WEIGHT_UNIT", out var unit) && unit == "1";
            double InUnit(double w) => jin ? Store.Round(w * 2) : w;
            double? DsUnit(Order o) => lines.FirstOrDefault(x => o.Has(x.CzId))?.DsUnitMoney
                ?? lines.FirstOrDefault(x => x.ProductId != null && x.ProductId == o.ProductId)?.DsUnitMoney;
            var hs = new Hs
            {
                Desk = desk,
                VipKey = vip.Id,
                VipName = vip.VipName,
                Id = Store.NewId(),
                HsCode = t.NextCode("HS"),
                HsMode = i.HsMode,
                CarNo = i.CarNo,
                CarPhone = i.CarPhone,
                Receiver = i.Receiver,
                ReceiverPhone = i.ReceiverPhone,
                TransportUnitFee = i.TransportUnitFee,
                Description = i.Description,
                EmployeeName = r.Who.EmployeeName,
                CreatedTime = Store.Now(),
                Orders = orders,
                Szs = szs
            };
            hs.BatchCode = "P" + hs.HsCode;
            foreach (var g in orders.GroupBy(o => desk == "gh" ? o.Key : o.ProductId))
            {
                double w = Store.Round(g.Sum(o => o.NetWeight ?? o.Weight ?? 0)), money = Store.Round(g.Sum(o => o.Money ?? 0)), paid = Store.Round(g.Sum(o => o.PayMoney ?? o.Money ?? 0));
                var ds = DsUnit(g.First());
                hs.ProductList.Add(new HsProduct
                {
                    CzId = desk == "gh" ? g.First().CzUid : null,
                    ProductId = g.First().ProductId,
                    ProductName = g.First().ProductName,
                    Weight = w,
                    WeightByWeightUnit = InUnit(w).ToString("0.##"),
                    Money = money,
                    PayMoney = paid,
                    Price = g.First().Price ?? 0,
                    AveragePrice = w > 0 ? Store.Round(paid / InUnit(w)) : 0,
                    DsUnitMoney = ds,
                    DsMoney = i.HsMode == 1 ? 0 : Store.Round((ds ?? 0) * InUnit(w))
                });
            }
            hs.SzList = szs.Select(sz => new HsSz { SzId = sz.Id, SzTypeId = sz.SzTypeId, SzTypeName = sz.SzTypeName, Money = sz.PayMoney ?? 0, PayModes = sz.PayModes }).ToList();
            hs.DsMoney = Store.Round(i.HsMode == 1 ? i.DsMoney ?? 0 : hs.ProductList.Sum(p => p.DsMoney));
            hs.SzMoney = Store.Round(hs.SzList.Sum(s => s.Money));
            double goods;
            if (desk == "gh")
            {
                hs.GhWeight = Store.Round(orders.Sum(o => o.Weight ?? 0));
                hs.GhWeightByWeightUnit = InUnit(hs.GhWeight.Value).ToString("0.##");
                goods = (hs.GhMoney = Store.Round(orders.Sum(o => o.Money ?? 0))).Value;
            }
            else
            {
                goods = (hs.ShPayMoney = Store.Round(orders.Sum(o => o.PayMoney ?? o.Money ?? 0))).Value;
            }
            hs.HsMoney = Store.Round(goods + hs.DsMoney + hs.SzMoney);

            foreach (var o in orders)
            {
                o.StateBeforeHs = o.State;
                o.State = 5;
                o.BatchCode = hs.BatchCode;
                Push(r, o, 2);
            }
            foreach (var sz in szs)
            {
                sz.State = 5;
                sz.BatchCode = hs.BatchCode;
            }
            vip.TotalNotPayMoney = Store.Round(vip.TotalNotPayMoney + hs.HsMoney);
            vip.Modified = Store.Now();
            r.Store.Push(t, null, 2, "Vip", vip);
            t.Hss.Add(hs);
            r.Store.Push(t, desk, 1, "Hs", hs);
            return Env.Ok(hs);
        }

        private static Env VoidSettle(Req r, string desk)
        {
            var deny = Api.Deny(r, "zf");
            if (deny != null)
            {
                return deny;
            }
            var i = r.Body<HsIn>();
            var t = r.Tenant;
            var hs = t.Hss.FirstOrDefault(x => x.Desk == desk && x.Id == i.Id);
            if (hs == null)
            {
                return Api.NotFound("核算单");
            }
            if (hs.State != 1)
            {
                return Api.Stale(hs.State, hs.BatchCode);
            }
            hs.State = 0;
            hs.RejectedTime = Store.Now();
            hs.RejectedDesc = i.Description;
            foreach (var o in hs.Orders)
            {
                o.State = o.StateBeforeHs;
                o.StateBeforeHs = null;
                o.BatchCode = null;
                Push(r, o, 2);
            }
            foreach (var sz in hs.Szs)
            {
                sz.State = 1;
                sz.BatchCode = null;
            }
            var vip = t.Vips.First(v => v.Id == hs.VipKey);
            vip.TotalNotPayMoney = Store.Round(vip.TotalNotPayMoney - hs.HsMoney);
            vip.Modified = Store.Now();
            r.Store.Push(t, null, 2, "Vip", vip);
            r.Store.Push(t, desk, 2, "Hs", hs);
            return Env.Ok(hs);
        }

        private static Env History(Req r, string desk, string kind)
        {
            var o = Find(r, desk, r.R("uid"));
            if (o == null)
            {
                return Api.NotFound("单据");
            }
            return Env.Ok(o.History.TryGetValue(kind, out var rows) ? rows : new List<JsonNode>());
        }

        /// <summary>Documents of a desk: cj/kd all lots, cz weighed, fk paid, dfk waiting for payment, dhs waiting for settlement; vipId and state filter.</summary>
        private static Env List(Req r, string desk, string kind)
        {
            string vipId = r.Q("vipId");
            int? state = r.QInt("state");
            var items = r.Tenant.Orders.Where(o => o.Desk == desk && (vipId == null || o.VipId == vipId) && (state == null || o.State == state)
                && (kind == "cz" ? o.CzUid != null
                    : kind == "fk" ? o.FkId != null
                    : kind == "dfk" ? o.State == 3
                    : kind == "dhs" ? (o.State == 3 || o.State == 4) && o.BatchCode == null && o.VipId != null
                    : true));
            var page = Api.Page(r, items, o => kind == "fk" ? o.FkTime : kind == "cz" ? o.CzTime : o.CreatedTime, l => new Dictionary<string, object>
            {
                ["totalWeight"] = Store.Round(l.Sum(o => o.NetWeight ?? o.Weight ?? 0)),
                ["totalMoney"] = Store.Round(l.Sum(o => o.Money ?? 0)),
                ["totalPaidMoney"] = Store.Round(l.Sum(o => o.PayMoney ?? 0)),
                ["totalPayDiscountMoney"] = Store.Round(l.Sum(o => o.PayDiscountMoney ?? 0))
            });
            if (desk == "gh")
            {
                page.Data = ((List<Order>)page.Data).Select(o => o.Row(kind)).ToList();
            }
            return page;
        }

        private static Env SettleList(Req r, string desk)
        {
            string vipId = r.Q("vipId");
            int? state = r.QInt("state");
            var items = r.Tenant.Hss.Where(h => h.Desk == desk && (vipId == null || h.VipKey == vipId) && (state == null ? h.State != 0 : h.State == state));
            return Api.Page(r, items, h => h.CreatedTime, l => new Dictionary<string, object>
            {
                [desk == "sh" ? "totalShPayMoney" : "totalGhMoney"] = Store.Round(l.Sum(h => h.ShPayMoney ?? h.GhMoney ?? 0)),
                ["totalSzMoney"] = Store.Round(l.Sum(h => h.SzMoney)),
                ["totalDsMoney"] = Store.Round(l.Sum(h => h.DsMoney)),
                ["totalHsMoney"] = Store.Round(l.Sum(h => h.HsMoney))
            });
        }
    }
}
