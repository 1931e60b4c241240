using System.Windows.Controls.Primitives;

namespace RenlaDex.customize
{
    /// <summary>
    /// 自定义弹出层：代码只负责打开（IsOpen = true），点击弹出层以外的地方时自动关闭
    /// </summary>
    public class ByPopup : Popup
    {
        public ByPopup()
        {
            StaysOpen = false;
        }
    }
}
