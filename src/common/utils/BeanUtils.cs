/*
 * Copies public property values from one object onto another, matching properties by name through
 * reflection. Null values, properties marked IgnoreCopy and names absent on the target are
 * skipped. Any property whose read or write throws is silently skipped too.
 */
using System;
using System.Reflection;
using RenlaDex.common.annotation;

namespace RenlaDex.common.utils
{
  public class BeanUtils
  {
    public static void CopyProperties(object source, object target)
    {
      if (source == null || target == null) return;

      Type sourceType = source.GetType();
      Type targetType = target.GetType();

      PropertyInfo[] properties = sourceType.GetProperties();
      foreach (PropertyInfo property in properties)
      {
        try
        {
          var sourceValue = property.GetValue(source, null);
          if (sourceValue == null)
          {
            continue;
          }
          var hasIgnoreCopy = false;
          var customAttributes = property.GetCustomAttributes(false);
          foreach (var customAttribute in customAttributes)
          {
            if (customAttribute is IgnoreCopy)
            {
              hasIgnoreCopy = true;
              break;
            }
          }
          if (hasIgnoreCopy)
          {
            continue;
          }
          // Matching is by name only. If the types are not assignable, SetValue throws and the
          // empty catch skips that property.
          PropertyInfo targetPropertyInfo = targetType.GetProperty(property.Name);
          if (targetPropertyInfo != null)
            targetPropertyInfo.SetValue(target, sourceValue);
        }
        catch (Exception)
        {
        }
      }
    }
  }
}
