using System.Windows.Controls;

namespace RenlaDex.customize
{
    /// <summary>
    /// 自定义文本框
    /// </summary>
    public class ByTextBox : TextBox
    {
    }
}
