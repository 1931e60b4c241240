/*
 * Models a fixed set of document types as shared instances, each pairing a short code with a
 * Chinese display name. The private constructor keeps the ten static fields as the only instances,
 * and FromCode maps a stored code back to one of them, so results can be compared by reference.
 */
namespace RenlaDex.common.byenum {
	public class DocumentTypeEnum {
		/// <summary>
		/// These initializers read the NAME constants declared further down, which works because
		/// const values are inlined at compile time rather than assigned in declaration order.
		/// </summary>
		public static readonly DocumentTypeEnum CJ = new DocumentTypeEnum("CJ", CJ_NAME);
		public static readonly DocumentTypeEnum CZ = new DocumentTypeEnum("CZ", CZ_NAME);
		public static readonly DocumentTypeEnum FK = new DocumentTypeEnum("FK", FK_NAME);
		public static readonly DocumentTypeEnum HYJS = new DocumentTypeEnum("HYJS", HYJS_NAME);
		public static readonly DocumentTypeEnum HYJSFJ = new DocumentTypeEnum("HYJSFJ", HYJSFJ_NAME);
		public static readonly DocumentTypeEnum HYYF = new DocumentTypeEnum("HYYF", HYYF_NAME);
		public static readonly DocumentTypeEnum HYYFFJ = new DocumentTypeEnum("HYYFFJ", HYYFFJ_NAME);
		public static readonly DocumentTypeEnum HYTK = new DocumentTypeEnum("HYTK", HYTK_NAME);
		public static readonly DocumentTypeEnum ZC = new DocumentTypeEnum("ZC", ZC_NAME);
		public static readonly DocumentTypeEnum ZCFJ = new DocumentTypeEnum("ZCFJ", ZCFJ_NAME);
		/// <summary>
		/// The CODE constants repeat the literals passed to the instances above so they can serve
		/// as switch labels; a code changed in one place must be changed in the other or FromCode
		/// stops finding it.
		/// </summary>
		public const string CJ_CODE = "CJ";
		public const string CZ_CODE = "CZ";
		public const string FK_CODE = "FK";
		public const string HYJS_CODE = "HYJS";
		public const string HYJSFJ_CODE = "HYJSFJ";
		public const string HYYF_CODE = "HYYF";
		public const string HYYFFJ_CODE = "HYYFFJ";
		public const string HYTK_CODE = "HYTK";
		public const string ZC_CODE = "ZC";
		public const string ZCFJ_CODE = "ZCFJ";
		private const string CJ_NAME = "销售";
		private const string CZ_NAME = "销售退货";
		private const string FK_NAME = "销售作废";
		private const string HYJS_NAME = "结算";
		private const string HYJSFJ_NAME = "结算作废";
		private const string HYYF_NAME = "预付";
		private const string HYYFFJ_NAME = "预付作废";
		private const string HYTK_NAME = "退款";
		private const string ZC_NAME = "支出";
		private const string ZCFJ_NAME = "支出作废";
		private readonly string _code;
		private readonly string _name;

		private DocumentTypeEnum(string code, string name) {
			this._code = code;
			this._name = name;
		}

		public string Code {
			get { return _code; }
		}

		public string Name {
			get { return _name; }
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so "cj" or " CJ" return null, as do null and any
		/// unknown code; callers must handle the null result.
		/// </summary>
		public static DocumentTypeEnum FromCode(string code) {
			switch (code) {
				case CJ_CODE:
					return CJ;

				case CZ_CODE:
					return CZ;

				case FK_CODE:
					return FK;

				case HYJS_CODE:
					return HYJS;

				case HYJSFJ_CODE:
					return HYJSFJ;

				case HYYF_CODE:
					return HYYF;

				case HYYFFJ_CODE:
					return HYYFFJ;

				case HYTK_CODE:
					return HYTK;

				case ZC_CODE:
					return ZC;

				case ZCFJ_CODE:
					return ZCFJ;
			}

			return null;
		}
	}
}
