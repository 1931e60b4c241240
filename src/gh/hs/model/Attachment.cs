/*
 * A plain data holder for one image attachment: a nullable position, so one may be left unset, and
 * the image URL.
 */
namespace RenlaDex.gh.hs.model {
    public class Attachment {
        /// <summary>
        /// 序号
        /// </summary>
        private int? _index;

        /// <summary>
        /// 图片URL
        /// </summary>
        private string _url;

        public int? Index {
            get => _index;
            set => _index = value;
        }

        public string Url {
            get => _url;
            set => _url = value;
        }
    }
}
