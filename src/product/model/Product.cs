/*
 * Maps a product row of t_product. The ImageUrl setter also derives ImageName from the URL, so
 * setting ImageUrl updates a stored column.
 */
using RenlaDex.common.annotation;

namespace RenlaDex.product.model
{
    /// <summary>
    /// 商品，对应 t_product。ImageUrl、DelFlag、MqttOpt 没有列。
    /// </summary>
    [ByTable(Table = "t_product")]
    public class Product
    {
        private string _imageUrl;

        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }

        [ByTable(Column = "px")]
        public int? Px { get; set; }

        [ByTable(Column = "product_code")]
        public string ProductCode { get; set; }

        [ByTable(Column = "product_name")]
        public string ProductName { get; set; }

        [ByTable(Column = "pinyin")]
        public string Pinyin { get; set; }

        [ByTable(Column = "produce_address")]
        public string ProduceAddress { get; set; }

        [ByTable(Column = "product_spec")]
        public string ProductSpec { get; set; }

        /// <summary>
        /// 图片文件名（Resources/images 下）
        /// </summary>
        [ByTable(Column = "image_name")]
        public string ImageName { get; set; }

        [ByTable(Column = "enable_flag")]
        public int? EnableFlag { get; set; }

        /// <summary>
        /// 图片地址；设置时把最后一个 '/' 之后的文字存入 ImageName
        /// </summary>
        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                _imageUrl = value;
                // A null or blank URL leaves ImageName as it was.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Keeps the text after the last '/'. For example, "images/a/b.png" gives
                    // "b.png", and a string with no '/' is kept whole because LastIndexOf returns
                    // -1.
                    ImageName = value.Substring(value.LastIndexOf("/") + 1);
                }
            }
        }

        /// <summary>
        /// 1 服务端已删除
        /// </summary>
        public int? DelFlag { get; set; }

        /// <summary>
        /// 推送操作：1 新增 2 修改 3 删除 0 仅通知
        /// </summary>
        public int MqttOpt { get; set; }
    }
}
