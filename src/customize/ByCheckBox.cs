using System.Windows.Controls;

namespace RenlaDex.customize
{
    /// <summary>
    /// 自定义复选框
    /// </summary>
    public class ByCheckBox : CheckBox
    {
    }
}
