/*
 * Defines seven shared payment-mode instances, each with a code and a Chinese name, alongside
 * constants for the names and codes. FromCode turns a stored code into its instance, and IsXJL
 * classifies a code by comparing it with the code constants.
 */
namespace RenlaDex.common.byenum {
	public class PayModeEnum {
		public static readonly PayModeEnum XJ = new PayModeEnum("XJ", "现金");
		public static readonly PayModeEnum WZF = new PayModeEnum("WZF", "微支付");
		public static readonly PayModeEnum ZFB = new PayModeEnum("ZFB", "支付宝");
		public static readonly PayModeEnum YLK = new PayModeEnum("YLK", "银联卡");
		public static readonly PayModeEnum SZ = new PayModeEnum("SZ", "赊账");
		public static readonly PayModeEnum YE = new PayModeEnum("YE", "充值卡");
		public static readonly PayModeEnum YH = new PayModeEnum("YH", "优惠");

		/// <summary>
		/// These constants hold display names, not codes; PAY_MODE_ZH has no instance and no code
		/// constant, so FromCode never returns it.
		/// </summary>
		public const string PAY_MODE_XJ = "现金";
		public const string PAY_MODE_SZ = "赊账";
		public const string PAY_MODE_WZF = "微支付";
		public const string PAY_MODE_ZFB = "支付宝";
		public const string PAY_MODE_YLK = "银联卡";
		public const string PAY_MODE_YE = "充值卡";
		public const string PAY_MODE_ZH = "组合支付";
		public const string PAY_MODE_YH = "优惠";

		public const string PAY_MODE_XJ_CODE = "XJ";
		public const string PAY_MODE_SZ_CODE = "SZ";
		public const string PAY_MODE_WZF_CODE = "WZF";
		public const string PAY_MODE_ZFB_CODE = "ZFB";
		public const string PAY_MODE_YLK_CODE = "YLK";
		public const string PAY_MODE_YE_CODE = "YE";
		public const string PAY_MODE_YH_CODE = "YH";

		private string _code;
		private string _name;

		private PayModeEnum(string code, string name) {
			this._code = code;
			this._name = name;
		}

		/// <summary>
		/// Public setters mutate the shared static instance for every caller.
		/// </summary>
		public string Code {
			get { return _code; }
			set { this._code = value; }
		}

		public string Name {
			get { return _name; }
			set { this._name = value; }
		}

		/// <summary>
		/// 验证传入的支付方式是否涉及到现金流
		/// </summary>
		/// <param name="payModeCode">支付方式代码</param>
		/// <returns>返回验证结果，true=代表涉及【微支付，银联卡，支付宝，现金】，false=代表其他赊账等</returns>
		public static bool IsXJL(string payModeCode) {
			// Only these four codes give true; SZ, YE, YH, null and any unknown code give false.
			if (payModeCode == PAY_MODE_XJ_CODE || payModeCode == PAY_MODE_WZF_CODE || payModeCode == PAY_MODE_YLK_CODE || payModeCode == PAY_MODE_ZFB_CODE) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Uses exact, case-sensitive string matching on the code constants; an unknown,
		/// differently cased or null code returns null.
		/// </summary>
		public static PayModeEnum FromCode(string code) {
			switch (code) {
				case PAY_MODE_XJ_CODE:
					return XJ;

				case PAY_MODE_WZF_CODE:
					return WZF;

				case PAY_MODE_ZFB_CODE:
					return ZFB;

				case PAY_MODE_YLK_CODE:
					return YLK;

				case PAY_MODE_SZ_CODE:
					return SZ;

				case PAY_MODE_YE_CODE:
					return YE;

				case PAY_MODE_YH_CODE:
					return YH;
			}

			return null;
		}
	}
}
