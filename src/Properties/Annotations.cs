using System;

namespace RenlaDex.Properties
{
    /// <summary>
    /// 标记触发属性变更通知的方法（代码分析用，运行时无作用）
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
