/*
 * Checks whether the logged-in employee holds a given permission and, when not, can show a message
 * window; each permission is a shared static instance pairing a code with a Chinese description.
 */
using System.Windows;
using RenlaDex.common.cache;
using RenlaDex.confirm.window;

namespace RenlaDex.common.byenum {
	public class PermissionEnum {
		private string _code;
		private string _desc;

		private PermissionEnum(string code, string desc) {
			_code = code;
			_desc = desc;
		}

		public string Code {
			get { return _code; }
		}

		public string Desc {
			get { return _desc; }
		}

		/// <summary>
		/// 验证是否有权限
		/// </summary>
		/// <param name="permissionEnum">权限</param>
		/// <param name="window">出错时的弹框</param>
		/// <param name="showError">当没有权限时是否弹框提醒？默认弹框</param>
		/// <returns>返回验证结果</returns>
		public static bool Check(PermissionEnum permissionEnum, Window window, bool showError = true) {
			//0000是管理员账户 跳过权限验证
			if (TenantInfoCache.Employee.EmployeeCode == "0000") return true;

			// Permission is read as a comma-separated list of codes; a null or blank list goes
			// straight to denial.
			var permission = TenantInfoCache.Employee.Permission;
			if (!string.IsNullOrWhiteSpace(permission)) {
				// Appending a comma to both sides lets the last entry match and stops a code
				// matching only the start of a longer entry, e.g. "cz," is not found in "czx," but
				// is found in "cj,cz,".
				if ((permission + ",").IndexOf(permissionEnum.Code + ",", System.StringComparison.Ordinal) >= 0) {
					return true;
				}
			}

			// With showError false the caller gets false silently and must report the denial
			// itself.
			if (showError) {
				new MessageWindow("您没有" + permissionEnum.Desc + "！", false, false, window, MessageType.Info) {Owner = window}.ShowDialog(false, true, 0d);
			}

			return false;
		}

		public static PermissionEnum Cj = new PermissionEnum("cj", "开单权限");
		public static PermissionEnum Cz = new PermissionEnum("cz", "称重权限");
		public static PermissionEnum Fk = new PermissionEnum("fk", "付款权限");
		public static PermissionEnum Kd = new PermissionEnum("kd", "开单权限");
		public static PermissionEnum VipJs = new PermissionEnum("vip_js", "客户结算权限");
		public static PermissionEnum VipEdit = new PermissionEnum("vip_edit", "编辑客户权限");
		public static PermissionEnum Sz = new PermissionEnum("vip_sz", "客户支出权限");
		public static PermissionEnum Logoff = new PermissionEnum("logoff", "注销账户权限");
		public static PermissionEnum WebLogin = new PermissionEnum("web_login", "登录后台权限");
		public static PermissionEnum Zf = new PermissionEnum("zf", "作废权限");
		public static PermissionEnum OrderEdit = new PermissionEnum("order_edit", "修改权限");
		/// <summary>
		/// ShHs and GhHs share the code vip_hs, so one list entry passes both checks.
		/// </summary>
		public static PermissionEnum ShHs = new PermissionEnum("vip_hs", "收货核算权限");
		public static PermissionEnum GhHs = new PermissionEnum("vip_hs", "购货核算权限");
	}
}
