/*
 * Declares the public class ControlStateChangeUtils, which has no members.
 */
namespace RenlaDex.common.utils
{
  public class ControlStateChangeUtils
  {
  }
}
