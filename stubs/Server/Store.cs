// Stand-in for the shop server's database: tenants with their employees, products, members, expense
// types, orders of both desks, settlements, member payments, expenses and shifts, held in memory and
// loaded from seed.json. Public fields are internal bookkeeping; public properties are what the JSON
// answers carry (camelCase, nulls left out).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RenlaDex.Server
{
    internal class Employee
    {
        public DateTime Modified;
        public string Id { get; set; }
        public string EmployeeCode { get; set; }
        public string EmployeeName { get; set; }
        public string Password { get; set; }
        public string MobilePhone { get; set; }
        public string Permission { get; set; }
        public int EnableFlag { get; set; } = 1;
        public int DelFlag { get; set; }
    }

    internal class Product
    {
        public DateTime Modified;
        public string Id { get; set; }
        public int? Px { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string Pinyin { get; set; }
        public string ProduceAddress { get; set; }
        public string ProductSpec { get; set; }
        public string ImageUrl { get; set; }
        public int EnableFlag { get; set; } = 1;
        public int DelFlag { get; set; }
    }

    internal class Vip
    {
        public DateTime Modified;
        public string Id { get; set; }
        public int? Px { get; set; }
        public string VipCode { get; set; }
        public string VipName { get; set; }
        public string Pinyin { get; set; }
        public string MobilePhone { get; set; }
        public double AccountBalance { get; set; }
        public double TotalNotPayMoney { get; set; }
        public string Tag { get; set; }
        public string Address { get; set; }
        public string Telephone { get; set; }
        public string Description { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int EnableFlag { get; set; } = 1;
        public int DelFlag { get; set; }
    }

    internal class SzType
    {
        public DateTime Modified;
        public string Id { get; set; }
        public string SzTypeCode { get; set; }
        public string SzTypeName { get; set; }
        public int EnableFlag { get; set; } = 1;
        public int DelFlag { get; set; }
    }

    /// <summary>One lot of a desk: sh 采集→称重→付款, gh 开单→称重→付款; then 核算.</summary>
    internal class Order
    {
        public string Desk, Key, OpenUid, OpenDesc, FkId;
        public int Px;
        public int? StateBeforeHs;
        public DateTime? OpenModified;
        public List<string> VoidedFk = new List<string>();
        public Dictionary<string, List<JsonNode>> History = new Dictionary<string, List<JsonNode>>();

        private bool IsSh => Desk == "sh";
        public string Id => FkId ?? Key;
        public string Uid => CzUid ?? OpenUid;
        public string CjUid => IsSh ? OpenUid : null;
        public string KdUid => IsSh ? null : OpenUid;
        public int? CjPx => IsSh ? Px : null;
        public int? KdPx => IsSh ? null : Px;
        public string CjDesc => IsSh ? OpenDesc : null;
        public string KdDesc => IsSh ? null : OpenDesc;
        public DateTime? CjModifiedTime => IsSh ? OpenModified : null;
        public DateTime? KdModifiedTime => IsSh ? null : OpenModified;
        public string CzUid { get; set; }
        public int? State { get; set; }
        public int? CzMode { get; set; }
        public bool IsGross { get; set; }
        public string VipId { get; set; }
        public string VipCode { get; set; }
        public string VipName { get; set; }
        public int? VipPx { get; set; }
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public string CarNo { get; set; }
        public string Seller { get; set; }
        public string SellerName => Seller;
        public double? Price { get; set; }
        public double? WeightMinusRatio { get; set; }
        public double? GrossWeight { get; set; }
        public double? TareWeight { get; set; }
        public double? Weight { get; set; }
        public double? MinusWeight { get; set; }
        public double? NetWeight { get; set; }
        public double? Money { get; set; }
        public double? HandingCostUnitFee { get; set; }
        public double? HandingCost { get; set; }
        public double? PayMoney { get; set; }
        public double? PayDiscountMoney { get; set; }
        public string PayModes { get; set; }
        public string CzDesc { get; set; }
        public string FkDesc { get; set; }
        // the remark of the document a row stands for: sh reads it only on payment rows (FkOrderWindow); a gh desk row
        // waiting to be weighed gives its order-entry remark, a weighed one its weighing remark, a paid one its payment remark
        public string Description => IsSh ? FkDesc : State == 3 ? CzDesc : State >= 4 ? FkDesc : OpenDesc;
        public string EmployeeCode { get; set; }
        public string EmployeeName { get; set; }
        public string BatchCode { get; set; }
        public DateTime? CreatedTime { get; set; }
        public DateTime? CzTime { get; set; }
        public DateTime? FkTime { get; set; }
        public DateTime? ModifiedTime { get; set; }
        public DateTime? VipModifiedTime { get; set; }
        public DateTime? RejectedTime { get; set; }
        public string RejectedDesc { get; set; }

        /// <summary>The order as a row of a gh list of one stage's documents (kd, cz, dfk, fk, dhs), with that stage's remark.</summary>
        public JsonNode Row(string kind)
        {
            var row = JsonSerializer.SerializeToNode(this, Json.Options);
            row["description"] = kind == "kd" ? OpenDesc : kind == "cz" || kind == "dfk" ? CzDesc : FkDesc;
            return row;
        }

        /// <summary>Whether an id the program sends names this order: its lot/ticket, weighing or payment id.</summary>
        public bool Has(string id)
        {
            return id != null && (id == OpenUid || id == CzUid || id == Key || id == FkId);
        }

        /// <summary>Keeps the order as it now stands, stamped with who changed it and when, in one history list.</summary>
        public void Note(string kind, Employee by)
        {
            var row = JsonSerializer.SerializeToNode(this, Json.Options).AsObject();
            row["employeeCode"] = by.EmployeeCode;
            row["employeeName"] = by.EmployeeName;
            row["modifiedTime"] = Store.Now().ToString(Json.DateFormat);
            if (!History.TryGetValue(kind, out var rows))
            {
                History[kind] = rows = new List<JsonNode>();
            }
            rows.Add(row);
        }
    }

    internal class HsProduct
    {
        public string CzId { get; set; }
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public double Weight { get; set; }
        public string WeightByWeightUnit { get; set; }
        public double Money { get; set; }
        public double PayMoney { get; set; }
        public double Price { get; set; }
        public double AveragePrice { get; set; }
        public double? DsUnitMoney { get; set; }
        public double DsMoney { get; set; }
    }

    internal class HsSz
    {
        public string SzId { get; set; }
        public string SzTypeId { get; set; }
        public string SzTypeName { get; set; }
        public double Money { get; set; }
        public string PayModes { get; set; }
        public string SzNameWithMoney => SzTypeName + " " + Money.ToString("0.00");
    }

    /// <summary>A settlement (核算) of one member's orders of one desk, with expenses.</summary>
    internal class Hs
    {
        public string Desk, VipKey;
        public List<Order> Orders = new List<Order>();
        public List<SzOrder> Szs = new List<SzOrder>();
        public string Id { get; set; }
        public string HsCode { get; set; }
        public string BatchCode { get; set; }
        public string VipId => VipKey;
        public string VipName { get; set; }
        public int? HsMode { get; set; }
        public int State { get; set; } = 1;
        public List<Order> ShList => Desk == "sh" ? Orders : null;
        public List<Order> GhList => Desk == "gh" ? Orders : null;
        public List<HsProduct> ProductList { get; set; } = new List<HsProduct>();
        public List<HsSz> SzList { get; set; } = new List<HsSz>();
        public double? ShPayMoney { get; set; }
        public double? GhMoney { get; set; }
        public double? GhWeight { get; set; }
        public string GhWeightByWeightUnit { get; set; }
        public double DsMoney { get; set; }
        public double SzMoney { get; set; }
        public double HsMoney { get; set; }
        public string CarNo { get; set; }
        public string CarPhone { get; set; }
        public string Receiver { get; set; }
        public string ReceiverPhone { get; set; }
        public double? TransportUnitFee { get; set; }
        public string Description { get; set; }
        public string EmployeeName { get; set; }
        public List<Dictionary<string, object>> AttachmentUrls { get; set; } = new List<Dictionary<string, object>>(); // {index, url}
        public DateTime? CreatedTime { get; set; }
        public DateTime? RejectedTime { get; set; }
        public string RejectedDesc { get; set; }
    }

    internal class VipPay
    {
        public List<Hs> Settled = new List<Hs>();
        public string Id { get; set; }
        public string PayCode { get; set; }
        public string VipId { get; set; }
        public string VipName { get; set; }
        public string VipMobilePhone { get; set; }
        public string DocumentType { get; set; }
        public string PayModes { get; set; }
        public double? PayMoney { get; set; }
        public double? PayDiscountMoney { get; set; }
        public string Description { get; set; }
        public string EmployeeName { get; set; }
        public int State { get; set; } = 1;
        public DateTime? RecordedTime { get; set; }
        public DateTime? CreatedTime { get; set; }
        public DateTime? RejectedTime { get; set; }
        public string RejectedDesc { get; set; }
    }

    internal class SzOrder
    {
        public string Id { get; set; }
        public string SzCode { get; set; }
        public string VipId { get; set; }
        public string VipName { get; set; }
        public string SzTypeId { get; set; }
        public string SzTypeName { get; set; }
        public double? PayMoney { get; set; }
        public string PayModes { get; set; }
        public string Description { get; set; }
        public string EmployeeName { get; set; }
        public int State { get; set; } = 1;
        public string BatchCode { get; set; }
        public DateTime? RecordedTime { get; set; }
        public DateTime? CreatedTime { get; set; }
        public DateTime? RejectedTime { get; set; }
        public string RejectedDesc { get; set; }
    }

    internal class Shift
    {
        public string Id { get; set; }
        public DateTime? OnDutyTime { get; set; }
        public DateTime? OffDutyTime { get; set; }
        public string CreatedUser { get; set; }
    }

    internal class Tenant
    {
        public DateTime InfoModified, ConfigModified;
        public int Seq;
        public Dictionary<string, string> Devices = new Dictionary<string, string>();
        public List<Order> Orders = new List<Order>();
        public List<Hs> Hss = new List<Hs>();
        public List<VipPay> Pays = new List<VipPay>();
        public List<SzOrder> Szs = new List<SzOrder>();
        public List<Shift> Shifts = new List<Shift>();

        public long TenantId { get; set; }
        public string Username { get; set; }
        /// <summary>MD5 of the tenant password; admin 0000 always has the same one.</summary>
        public string Password { get; set; }
        public string MobilePhone { get; set; }
        public string OpenId { get; set; }
        public string MqttPassword { get; set; }
        /// <summary>Account marked abnormal: only admin 0000 may log in (login.000003).</summary>
        public bool OnlyAdmin { get; set; }
        public string TenantName { get; set; }
        public string TelPhone { get; set; }
        public string Address { get; set; }
        public string Industry { get; set; }
        public string Referrer { get; set; }
        public int? Rt { get; set; }
        public DateTime? LastLoginTime { get; set; }
        public Dictionary<string, string> Config { get; set; } = new Dictionary<string, string>();
        public List<Employee> Employees { get; set; } = new List<Employee>();
        public List<Product> Products { get; set; } = new List<Product>();
        public List<Vip> Vips { get; set; } = new List<Vip>();
        public List<SzType> SzTypes { get; set; } = new List<SzType>();

        public Employee Admin => Employees.First(e => e.EmployeeCode == "0000");

        /// <summary>The TenantInfo the program keeps in t_tenant_info.</summary>
        public object Info()
        {
            return new { tenantId = TenantId, username = Username, tenantName = TenantName, mobilePhone = MobilePhone, telPhone = TelPhone, address = Address, industry = Industry, lastLoginTime = LastLoginTime, openId = OpenId };
        }

        /// <summary>Next document number of the day, e.g. HS202501010001.</summary>
        public string NextCode(string prefix)
        {
            return prefix + Store.Now().ToString("yyyyMMdd") + (++Seq).ToString("D4");
        }
    }

    internal class Referrer
    {
        public string UserCode { get; set; }
        public string UserName { get; set; }
    }

    internal class UpgradeInfo
    {
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
        public DateTime? ReleaseDate { get; set; }
        public string AppPath { get; set; }
        public int Muv { get; set; }
    }

    internal class Notice
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public DateTime CreatedTime { get; set; }
    }

    internal class Session
    {
        public string Token;
        public Tenant Tenant;
        public Employee Employee;
        /// <summary>Its tenant was wiped (/api/admin/clear): it answers account_clear.000001.</summary>
        public bool Cleared;
    }

    internal class Captcha
    {
        public string Id, Phone, Type, Code;
        public DateTime Expires;
    }

    internal class Ticket
    {
        public string Id;
        public Tenant Tenant;
        public Employee Employee;
        public DateTime Expires;
        public int State = 3;
        public int TenantType;
    }

    internal class Store
    {
        public List<Tenant> Tenants { get; set; } = new List<Tenant>();
        public List<Referrer> Referrers { get; set; } = new List<Referrer>();
        public UpgradeInfo Upgrade { get; set; }
        public List<Notice> Notices { get; set; } = new List<Notice>();

        public DateTime Started = Now();
        public int MqttPort;
        public Action<string, string> Publish = (topic, payload) => { };
        public Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public Dictionary<string, Captcha> Captchas = new Dictionary<string, Captcha>();
        public Dictionary<string, Ticket> Tickets = new Dictionary<string, Ticket>();
        /// <summary>Settlement photos by name: content type and bytes.</summary>
        public Dictionary<string, (string Type, byte[] Data)> Files = new Dictionary<string, (string Type, byte[] Data)>();

        public static Store Load(string seedPath)
        {
            var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(seedPath), Json.Options);
            foreach (var t in store.Tenants)
            {
                t.InfoModified = t.ConfigModified = store.Started;
                t.Employees.ForEach(x => x.Modified = store.Started);
                t.Products.ForEach(x => x.Modified = store.Started);
                t.Vips.ForEach(x => x.Modified = store.Started);
                t.SzTypes.ForEach(x => x.Modified = store.Started);
            }
            return store;
        }

        /// <summary>Server time to the second, the precision of every time the program reads.</summary>
        public static DateTime Now()
        {
            var n = DateTime.Now;
            return new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second);
        }

        /// <summary>Epoch milliseconds of a server (local) time, as the program's lstmp is made.</summary>
        public static long Ms(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static string Md5(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        public static bool SameMd5(string a, string b)
        {
            return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static double Round(double v)
        {
            return Math.Round(v, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>A new token; the tenant's wiped tokens are dropped with it.</summary>
        public Session NewSession(Tenant t, Employee e)
        {
            Sessions.Values.Where(x => x.Tenant == t && x.Cleared).ToList().ForEach(x => Sessions.Remove(x.Token));
            var s = new Session { Token = NewId(), Tenant = t, Employee = e };
            Sessions[s.Token] = s;
            return s;
        }

        public Session SessionOf(string token)
        {
            return token != null && Sessions.TryGetValue(token, out var s) ? s : null;
        }

        /// <summary>Checks a code sent by /captcha/phone; it is used up only when asked to.</summary>
        public bool CheckCaptcha(string id, string phone, string code, string type, bool useUp)
        {
            if (id == null || !Captchas.TryGetValue(id, out var c) || c.Phone != phone || c.Code != code || c.Type != type || c.Expires < Now())
            {
                return false;
            }
            if (useUp)
            {
                Captchas.Remove(id);
            }
            return true;
        }

        /// <summary>Pushes one change to the clients of a desk ("sh"/"gh"; null = both): {"opt-Entity": [item]}.</summary>
        public void Push(Tenant t, string desk, int opt, string entity, object item)
        {
            var payload = JsonSerializer.Serialize(new Dictionary<string, object> { [opt + "-" + entity] = new[] { item } }, Json.Options);
            foreach (var d in desk == null ? new[] { "sh", "gh" } : new[] { desk })
            {
                Publish(t.OpenId + "-" + d + "b", payload);
            }
        }
    }
}
