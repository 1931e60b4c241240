namespace RenlaDex.gh.hs.model {
    /// <summary>
    /// 配送核算送装数据
    /// </summary>
    public class PostHsSz {
        private string _szId;

        /// <summary>
        /// 客户送装ID
        /// </summary>
        public string SzId {
            get { return _szId; }
            set { _szId = value; }
        }
    }
}
