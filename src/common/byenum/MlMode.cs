/*
 * Defines four shared rounding-mode instances, each with a string code and a Chinese name, plus
 * matching string and byte constants; nothing here links the byte codes to the instances.
 */
namespace RenlaDex.common.byenum {
	public class MlMode {
		public static readonly MlMode BML = new MlMode("BML", "不抹零");
		public static readonly MlMode MYJF = new MlMode("MYJF", "抹元角分");
		public static readonly MlMode MJF = new MlMode("MJF", "抹角分");
		public static readonly MlMode MF = new MlMode("MF", "抹分");
		public const string ML_MODE_BML = "BML";
		public const string ML_MODE_MYJF = "MYJF";
		public const string ML_MODE_MJF = "MJF";
		public const string ML_MODE_MF = "MF";
		public const byte ML_MODE_BML_CODE = 0;
		public const byte ML_MODE_MYJF_CODE = 3;
		public const byte ML_MODE_MJF_CODE = 2;
		public const byte ML_MODE_MF_CODE = 1;

		private string _code;
		private string _name;

		private MlMode(string code, string name) {
			this._code = code;
			this._name = name;
		}

		/// <summary>
		/// Both setters change the shared static instance, so an assignment is seen by every holder
		/// of that mode.
		/// </summary>
		public string Code {
			get { return _code; }
			set { this._code = value; }
		}

		public string Name {
			get { return _name; }
			set { this._name = value; }
		}
	}
}
