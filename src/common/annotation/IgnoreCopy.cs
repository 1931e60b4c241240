using System;

namespace RenlaDex.common.annotation
{
    /// <summary>
    /// BeanUtils.CopyProperties 不复制的属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreCopy : Attribute
    {
    }
}
