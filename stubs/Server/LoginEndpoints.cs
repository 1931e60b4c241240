// Stand-in for the shop server's account side: SMS codes (printed to the console instead of sent), tenant
// logins by SMS code or password, employee login, QR tickets (plus the phone's confirm endpoint),
// tokens and logout, registration, the current employee, shifts, tenant config, clock, upgrade info,
// notices and the platform URLs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;

namespace RenlaDex.Server
{
    internal static class LoginEndpoints
    {
        public class AuthIn
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public string MobilePhone { get; set; }
            public string CaptchaId { get; set; }
            public string Captcha { get; set; }
            public string EmployeeCode { get; set; }
            public string EmployeePassword { get; set; }
            public string Device { get; set; }
            public string Referrer { get; set; }
            public int? Rt { get; set; }
        }

        public static void Map(Api api)
        {
            api.On("GET", "/api/sysTime", false, r => Env.Ok(Store.Now().ToString(Json.DateFormat)));

            api.On("GET", "/api/captcha/phone", false, r =>
            {
                string phone = r.Q("mobilePhone"), type = (r.Q("operateType") ?? "login").ToUpperInvariant();
                if (phone == null)
                {
                    return Env.Fail("captcha.000001", "请输入手机号！");
                }
                if (type == "REG" && r.Store.Tenants.Any(t => t.MobilePhone == phone))
                {
                    return Env.Fail("register.000005", "手机号已注册！");
                }
                var c = new Captcha { Id = Store.NewId(), Phone = phone, Type = type, Code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(), Expires = Store.Now().AddMinutes(5) };
                r.Store.Captchas[c.Id] = c;
                Console.WriteLine("[SMS] to " + phone + " (" + type + "): code " + c.Code);
                return Env.Ok(c.Id);
            });

            api.On("POST", "/api/tenant/client/captcha/login", false, r =>
            {
                var a = r.Body<AuthIn>();
                var t = r.Store.Tenants.FirstOrDefault(x => x.MobilePhone == a.MobilePhone);
                if (t == null || !r.Store.CheckCaptcha(a.CaptchaId, a.MobilePhone, a.Captcha, "LOGIN", false))
                {
                    return Env.Fail("login.100000", t == null ? "手机号未注册！" : "验证码错误或已过期！");
                }
                if (t.Password == null)
                {
                    if (string.IsNullOrWhiteSpace(a.Password))
                    {
                        return Env.Fail("login.100001", "请设置登录密码！");
                    }
                    SetPassword(r, t, Regex.IsMatch(a.Password, "^[0-9a-fA-F]{32}$") ? a.Password.ToLowerInvariant() : Store.Md5(a.Password));
                }
                r.Store.CheckCaptcha(a.CaptchaId, a.MobilePhone, a.Captcha, "LOGIN", true);
                return Outdated(r) ?? LoggedIn(r, t, t.Admin, a.Device);
            });

            api.On("POST", "/api/tenant/client/login", false, r =>
            {
                var a = r.Body<AuthIn>();
                var t = r.Store.Tenants.FirstOrDefault(x => x.Username == a.Username);
                if (t == null || !Store.SameMd5(t.Password, a.Password))
                {
                    return Env.Fail("login.000001", "账号或密码错误！");
                }
                return Outdated(r) ?? LoggedIn(r, t, t.Admin, a.Device);
            });

            api.On("POST", "/api/tenant/client/employee/login", false, r =>
            {
                var a = r.Body<AuthIn>();
                var t = r.Store.Tenants.FirstOrDefault(x => x.Username == a.Username);
                if (t == null || !Store.SameMd5(t.Password, a.Password))
                {
                    return Env.Fail("login.000001", "账号或密码错误！");
                }
                var e = t.Employees.FirstOrDefault(x => x.EmployeeCode == a.EmployeeCode && x.DelFlag == 0);
                if (e == null || !Store.SameMd5(e.Password, a.EmployeePassword))
                {
                    return Env.Fail("login.000002", "员工账号或密码不正确！");
                }
                if (e.EnableFlag != 1)
                {
                    return Env.Fail("login.000004", "该员工已停用！");
                }
                if (t.OnlyAdmin && e.EmployeeCode != "0000")
                {
                    return Env.Fail("login.000003", "账户异常  请联系管理员登录！");
                }
                return Outdated(r) ?? LoggedIn(r, t, e, a.Device);
            });

            api.On("POST", "/api/tenant/logout", false, r =>
            {
                if (r.S != null)
                {
                    r.Store.Sessions.Remove(r.S.Token);
                }
                return Env.Ok();
            });

            api.On("GET", "/api/tenant/login/qrcode", false, r =>
            {
                var t = r.Store.Tenants.FirstOrDefault(x => x.Username == r.Q("username"));
                if (t == null)
                {
                    return Env.Fail("login.000001", "账号不存在！");
                }
                var ticket = new Ticket { Id = Store.NewId(), Tenant = t, Expires = Store.Now().AddMinutes(2) };
                r.Store.Tickets[ticket.Id] = ticket;
                Console.WriteLine("[QR] ticket for " + t.Username + ": POST " + r.Base + "/api/tenant/qrcode/confirm?ticket=" + ticket.Id + "&employeeCode=0000&tenantType=7");
                return Env.Ok(new { ticket = ticket.Id, imageBase64 = "data:image/png;base64," + Convert.ToBase64String(QrPicture(ticket.Id, r.QInt("size") ?? 400)) });
            });

            api.On("GET", "/api/tenant/qrcode/login/check", false, r =>
            {
                var id = r.Q("ticket");
                if (id == null || !r.Store.Tickets.TryGetValue(id, out var ticket) || ticket.Expires < Store.Now())
                {
                    return Env.Ok(new { loginState = 2 });
                }
                if (ticket.State != 1)
                {
                    return Env.Ok(new { loginState = ticket.State });
                }
                r.Store.Tickets.Remove(id);
                var s = r.Store.NewSession(ticket.Tenant, ticket.Employee);
                return Env.Ok(new { loginState = 1, employeeId = ticket.Employee.Id, token = s.Token, loginTime = Store.Now().ToString(Json.DateFormat), tenantType = ticket.TenantType, permission = ticket.Employee.Permission });
            });

            // The phone stand-in (not called by the program): an employee confirms a QR ticket for desk 7 (sh) or 8 (gh).
            api.On("POST", "/api/tenant/qrcode/confirm", false, r =>
            {
                var id = r.Q("ticket");
                if (id == null || !r.Store.Tickets.TryGetValue(id, out var ticket) || ticket.Expires < Store.Now() || ticket.State != 3)
                {
                    return Env.Fail("qrcode.000001", "二维码已失效！");
                }
                var e = ticket.Tenant.Employees.FirstOrDefault(x => x.EmployeeCode == (r.Q("employeeCode") ?? "0000") && x.DelFlag == 0 && x.EnableFlag == 1);
                int type = r.QInt("tenantType") ?? 7;
                if (e == null || (type != 7 && type != 8))
                {
                    return Env.Fail("qrcode.000002", "员工不存在或类型错误！");
                }
                ticket.Employee = e;
                ticket.TenantType = type;
                ticket.State = 1;
                return Env.Ok();
            });

            api.On("GET", "/api/platform/tenant/exist-account", false, r =>
                r.Store.Tenants.Any(t => t.Username == r.Q("username")) ? Env.Fail("register.000004", "账号已存在！") : Env.Ok());

            api.On("GET", "/api/platform/tenant/exist-phone", false, r =>
                r.Store.Tenants.Any(t => t.MobilePhone == r.Q("mobilePhone")) ? Env.Fail("register.000005", "手机号已注册！") : Env.Ok());

            api.On("POST", "/api/platform/tenant/register", false, r =>
            {
                var a = r.Body<AuthIn>();
                if (string.IsNullOrWhiteSpace(a.Username) || string.IsNullOrWhiteSpace(a.Password) || string.IsNullOrWhiteSpace(a.MobilePhone))
                {
                    return Env.Fail("register.000001", "请填写账号、密码和手机号！");
                }
                if (r.Store.Tenants.Any(t => t.Username == a.Username))
                {
                    return Env.Fail("register.000004", "账号已存在！");
                }
                if (r.Store.Tenants.Any(t => t.MobilePhone == a.MobilePhone))
                {
                    return Env.Fail("register.000005", "手机号已注册！");
                }
                if (!r.Store.CheckCaptcha(r.Q("captchaId"), a.MobilePhone, r.Q("captcha"), "REG", true))
                {
                    return Env.Fail("register.000002", "验证码错误或已过期！");
                }
                var now = Store.Now();
                var tenant = new Tenant
                {
                    TenantId = r.Store.Tenants.Max(t => t.TenantId) + 1,
                    Username = a.Username,
                    Password = a.Password.ToLowerInvariant(),
                    MobilePhone = a.MobilePhone,
                    TenantName = a.Username,
                    OpenId = Store.NewId(),
                    MqttPassword = Store.NewId(),
                    Referrer = a.Referrer,
                    Rt = a.Rt,
                    InfoModified = now,
                    ConfigModified = now,
                    Config = new Dictionary<string, string> { ["PRODUCT_WEIGHT_UNIT"] = "2" }
                };
                tenant.Employees.Add(new Employee { Id = Store.NewId(), EmployeeCode = "0000", EmployeeName = "管理员", Password = tenant.Password, MobilePhone = a.MobilePhone, Permission = "", Modified = now });
                r.Store.Tenants.Add(tenant);
                return Env.Ok(tenant.TenantId);
            });

            api.On("GET", "/api/platform/urls", false, r => Env.Ok(new Dictionary<string, string>
            {
                ["reset_password_url"] = r.Base + "/api/platform/reset-password",
                ["register_referrer_url"] = r.Base + "/api/platform/users/referrers"
            }));

            api.App.MapGet("/api/platform/reset-password", () => "Stand-in server: passwords are reset by SMS-code login here.");

            api.On("GET", "/api/platform/users/referrers", false, r => Env.Ok(r.Store.Referrers));

            api.On("GET", "/api/platform/upgrade", false, r => Env.Ok(r.Store.Upgrade));

            api.On("GET", "/api/platform/announcements", false, r => Env.Ok(r.Store.Notices.OrderByDescending(n => n.CreatedTime).ToList()));

            api.On("GET", "/api/platform/announcements/count", false, r =>
            {
                long since = long.TryParse(r.Q("lt"), out var lt) ? lt : long.MinValue;
                return Env.Ok(r.Store.Notices.Count(n => Store.Ms(n.CreatedTime) > since));
            });

            api.On("GET", "/api/platform/client-ip", false, r => Env.Ok(r.Ctx.Connection.RemoteIpAddress?.ToString()));

            api.On("GET", "/api/platform/tenant/config/{key}", false, r =>
            {
                var t = r.Tenant ?? r.Store.Tenants[0];
                return Env.Ok(t.Config.TryGetValue(r.R("key"), out var v) ? v : null);
            });

            api.On("GET", "/api/tenant/employees/current", true, r => Env.Ok(r.Who));

            api.On("POST", "/api/tenant/shifts", true, r =>
            {
                var shifts = r.Body<List<Shift>>();
                var done = new List<long>();
                foreach (var shift in shifts.Where(x => long.TryParse(x.Id, out _)))
                {
                    r.Tenant.Shifts.RemoveAll(x => x.Id == shift.Id);
                    r.Tenant.Shifts.Add(shift);
                    done.Add(long.Parse(shift.Id));
                }
                return Env.Ok(done);
            });
        }

        /// <summary>Sets the tenant password, which is also admin 0000's, and pushes the changed admin.</summary>
        public static void SetPassword(Req r, Tenant t, string md5)
        {
            t.Password = md5;
            t.Admin.Password = md5;
            t.Admin.Modified = Store.Now();
            r.Store.Push(t, null, 2, "Employee", t.Admin);
        }

        /// <summary>upgrade.000000 when the program (header v: P132) is older than the least usable version.</summary>
        private static Env Outdated(Req r)
        {
            var m = Regex.Match(r.Ctx.Request.Headers["v"].ToString(), "\\d+");
            if (r.Store.Upgrade != null && m.Success && int.Parse(m.Value) < r.Store.Upgrade.Muv)
            {
                return Env.Fail("upgrade.000000", "发现新版本，请升级！", new Dictionary<string, object> { ["appPath"] = r.Store.Upgrade.AppPath });
            }
            return null;
        }

        /// <summary>A new token (header `token`) for the employee, and the device's code.</summary>
        private static Env LoggedIn(Req r, Tenant t, Employee e, string device)
        {
            device = device ?? "";
            if (!t.Devices.TryGetValue(device, out var code))
            {
                t.Devices[device] = code = (t.Devices.Count + 1).ToString("D4");
            }
            var now = Store.Now();
            t.LastLoginTime = now;
            var env = Env.Ok(new { openId = t.OpenId, deviceCode = code, loginTime = now.ToString(Json.DateFormat), employeeId = e.Id, permission = e.Permission });
            env.Token = r.Store.NewSession(t, e).Token;
            return env;
        }

        /// <summary>A QR-looking PNG (finder squares and modules from the ticket's hash); the phone stand-in is the confirm endpoint.</summary>
        private static byte[] QrPicture(string ticket, int size)
        {
            const int n = 25;
            int cell = Math.Max(2, Math.Min(size, 1000) / (n + 2)), w = cell * (n + 2);
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(ticket));
            bool Dark(int x, int y)
            {
                foreach (var (fx, fy) in new[] { (0, 0), (n - 7, 0), (0, n - 7) })
                {
                    int dx = x - fx, dy = y - fy;
                    if (dx >= 0 && dx < 7 && dy >= 0 && dy < 7)
                    {
                        return Math.Max(Math.Abs(dx - 3), Math.Abs(dy - 3)) != 2;
                    }
                }
                // Data modules are just ticket-hash bits with no encoding or format information,
                // so no scanner can read the ticket back, unlike the scannable code a real QR
                // login needs.
                int bit = (y * n + x) * 7 % 256;
                return (hash[bit / 8] >> (bit % 8) & 1) == 1;
            }
            var raw = new byte[w * (w + 1)];
            for (int py = 0; py < w; py++)
            {
                for (int px = 0; px < w; px++)
                {
                    int x = px / cell - 1, y = py / cell - 1;
                    raw[py * (w + 1) + 1 + px] = (byte)(x >= 0 && y >= 0 && x < n && y < n && Dark(x, y) ? 0 : 255);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            for (int i = 0; i < 4; i++)
            {
                header[i] = header[4 + i] = (byte)(w >> (24 - 8 * i));
            }
            header[8] = 8;
            Chunk(png, "IHDR", header);
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                z.Write(raw);
            }
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            crc = ~crc;
            png.Write(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
            png.Write(body);
            png.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc });
        }
    }
}
