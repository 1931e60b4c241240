/*
 * Applies on-screen keypad presses to a TextBox. Decimal fields accept digits and one point with
 * at most two fraction digits; whole-number fields accept digits only; each kind has its own
 * backspace handler. Each handler rebuilds the text around the caret or selection and strips
 * redundant leading zeros. A value above the optional max is replaced by max; -1 means no limit.
 * The handler then refocuses the box and places the caret. ByKeyBoardValue and IsKeyboard
 * translate keypad keys into the strings and identifiers these handlers expect.
 */
using System;
using System.Windows.Controls;
using RenlaDex.customize;
using System.Windows.Controls.Primitives;

namespace RenlaDex.common.utils
{
  public static class ByKeyBoardUtils
  {
    /// <summary>
    /// A null, read-only or disabled box is left untouched. A blank key only gives the box focus.
    /// </summary>
    public static void HandleNumber(String key, TextBox textBox, double max = -1)
    {
      if (textBox == null || textBox.IsReadOnly || !textBox.IsEnabled) return;
      if (String.IsNullOrWhiteSpace(key))
      {
        textBox.Focus();
      }
      else
      {
        var oldValue = textBox.Text;
        // When the box is empty or all of its text is selected, the key replaces the whole value
        // instead of being inserted.
        if (string.IsNullOrWhiteSpace(oldValue) || textBox.SelectedText == textBox.Text)
        {
          if (key == ".")
          {
            HandleDotInputWhenTextBoxIsEmpty(textBox);
          }
          else
          {
            // clear原有值，直接显示键盘的值
            if (max != -1)
            {
              // Compares the single digit with max. For example, max 5 and key "7" puts max,
              // formatted to two decimals, in the box with the caret at the end.
              double newValue = Convert.ToDouble(key);
              if (newValue > max)
              {
                textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
                textBox.Focus();
                textBox.SelectionStart = textBox.Text.Length;
                textBox.SelectionLength = 0;
                return;
              }
            }
            textBox.Text = key;
            textBox.Focus();
            textBox.SelectionStart = 1;
            textBox.SelectionLength = 0;
          }
        }
        else
        {
          var selectionLength = textBox.SelectionLength;
          var selectionStart = textBox.SelectionStart;

          var restOldValue = oldValue;
          if (selectionLength != 0)
          {
            // restOldValue is the text without the selection, so a point inside the selected text
            // does not block a new one. For example, "1.5" with ".5" selected leaves "1", so "."
            // is accepted.
            restOldValue = oldValue.Substring(0, selectionStart) +
                           oldValue.Substring(selectionStart + selectionLength);
          }
          // textbox中有.，继续按.则不执行
          if (key == "." && restOldValue.Contains("."))
          {
            textBox.Focus();
            textBox.SelectionStart = selectionStart;
            textBox.SelectionLength = selectionLength;
          }
          else
          {
            // Inserts the key at the caret, replacing any selection. For example, "12" with the
            // caret at 1 and key "5" becomes "152".
            oldValue = oldValue.Substring(0, selectionStart) + key +
                       oldValue.Substring(selectionStart + selectionLength);
            // A third fraction digit is rejected and the previous caret and selection are
            // restored. For example, "1.25" plus "3" would give "1.253" and is refused.
            if (IsDecimalDigitsExceed(oldValue))
            {
              textBox.Focus();
              textBox.SelectionStart = selectionStart;
              textBox.SelectionLength = selectionLength;
            }
            else if (oldValue.StartsWith("."))
            {
              // Adds a zero before a leading point. For example, caret 0 in "5" plus "." gives
              // ".5", which becomes "0.5", and the caret is put after "0.".
              oldValue = "0" + oldValue;
              if (max != -1)
              {
                double newValue = Convert.ToDouble(oldValue);
                if (newValue > max)
                {
                  textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
                  textBox.Focus();
                  textBox.SelectionStart = textBox.Text.Length;
                  textBox.SelectionLength = 0;
                  return;
                }
              }
              textBox.Text = oldValue;
              textBox.Focus();
              textBox.SelectionStart = 2;
              textBox.SelectionLength = 0;
            }
            else if (oldValue.StartsWith("0") && !oldValue.StartsWith("0.") && oldValue != "0")
            {
              // Removes leading zeros but keeps a single zero before a point or a lone "0". For
              // example, "007" becomes "7" and "00.5" becomes "0.5".
              while (oldValue.StartsWith("0") && !oldValue.StartsWith("0.") && oldValue != "0")
              {
                oldValue = oldValue.Substring(1);
              }
              if (max != -1)
              {
                double newValue = Convert.ToDouble(oldValue);
                if (newValue > max)
                {
                  textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
                  textBox.Focus();
                  textBox.SelectionStart = textBox.Text.Length;
                  textBox.SelectionLength = 0;
                  return;
                }
              }
              textBox.Text = oldValue;
              textBox.Focus();
              // The caret is moved to 1 only when the key went in after position 0. For example,
              // "0" with the caret at 1 plus "7" gives "07", then "7", with the caret at 1.
              if (selectionStart != 0)
              {
                textBox.SelectionStart = 1;
              }

              textBox.SelectionLength = 0;
            }
            else
            {
              if (max != -1)
              {
                double newValue = Convert.ToDouble(oldValue);
                if (newValue > max)
                {
                  textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
                  textBox.Focus();
                  textBox.SelectionStart = textBox.Text.Length;
                  textBox.SelectionLength = 0;
                  return;
                }
              }
              textBox.Text = oldValue;
              textBox.Focus();
              // Puts the caret just after the inserted character.
              textBox.SelectionStart = selectionStart + 1;
              textBox.SelectionLength = 0;
            }
          }
        }
      }
    }

    /// <summary>
    /// Same flow as HandleNumber for whole numbers. A point is never accepted and only gives the
    /// box focus, and max is compared as a 64-bit integer.
    /// </summary>
    public static void HandleNatureNumber(String key, TextBox textBox, Int64 max = -1)
    {
      if (textBox == null || textBox.IsReadOnly || !textBox.IsEnabled) return;
      if (String.IsNullOrWhiteSpace(key) || key == ".")
      {
        textBox.Focus();
        return;
      }
      var oldValue = textBox.Text;
      // textbox中未初始值或者文本全选的情况下，点击按键直接用按键的值覆盖原有值
      if (string.IsNullOrWhiteSpace(oldValue) || textBox.SelectedText == textBox.Text)
      {
        if (max != -1)
        {
          var newValue = Convert.ToInt64(key);
          if (newValue > max)
          {
            textBox.Text = Convert.ToString(max);
            textBox.Focus();
            textBox.SelectionStart = textBox.Text.Length;
            textBox.SelectionLength = 0;
            return;
          }
        }
        textBox.Text = key;
        textBox.Focus();
        textBox.SelectionStart = 1;
        textBox.SelectionLength = 0;
      }
      else if (textBox.SelectedText == textBox.Text)
      {
        if (max != -1)
        {
          var newValue = Convert.ToInt64(key);
          if (newValue > max)
          {
            textBox.Text = Convert.ToString(max);
            textBox.Focus();
            textBox.SelectionStart = textBox.Text.Length;
            textBox.SelectionLength = 0;
            return;
          }
        }
        textBox.Text = key;
        textBox.Focus();
        textBox.SelectionStart = 1;
        textBox.SelectionLength = 0;
      }
      else
      {
        var selectionLength = textBox.SelectionLength;
        var selectionStart = textBox.SelectionStart;
        oldValue = oldValue.Substring(0, selectionStart) + key +
                   oldValue.Substring(selectionStart + selectionLength);
        // Removes every leading zero except a lone "0", so "05" becomes "5". The caret is then
        // moved to the end.
        if (oldValue.StartsWith("0") && oldValue != "0")
        {
          while (oldValue.StartsWith("0") && oldValue != "0")
          {
            oldValue = oldValue.Substring(1);
          }
          if (max != -1)
          {
            var newValue = Convert.ToInt64(oldValue);
            if (newValue > max)
            {
              textBox.Text = Convert.ToString(max);
              textBox.Focus();
              textBox.SelectionStart = textBox.Text.Length;
              textBox.SelectionLength = 0;
              return;
            }
          }
          textBox.Text = oldValue;
          textBox.Focus();
          textBox.SelectionStart = textBox.Text.Length;
          textBox.SelectionLength = 0;
        }
        else
        {
          if (max != -1)
          {
            // Clamps to max. For example, with max 100, "15" plus "0" at the end gives 150, and
            // the box shows "100".
            var newValue = Convert.ToInt64(oldValue);
            if (newValue > max)
            {
              textBox.Text = Convert.ToString(max);
              textBox.Focus();
              textBox.SelectionStart = textBox.Text.Length;
              textBox.SelectionLength = 0;
              return;
            }
          }
          textBox.Text = oldValue;
          textBox.Focus();
          textBox.SelectionStart = selectionStart + 1;
          textBox.SelectionLength = 0;
        }
      }
    }

    /// <summary>
    /// Backspace for decimal fields. An empty box is only focused, and a fully selected box is
    /// cleared.
    /// </summary>
    public static void HandleRemoveForNumber(TextBox textBox, double max = -1)
    {
      if (textBox == null || textBox.IsReadOnly || !textBox.IsEnabled) return;
      var oldValue = textBox.Text;
      if (String.IsNullOrWhiteSpace(oldValue))
      {
        textBox.Focus();
        return;
      }
      else if (textBox.SelectedText == textBox.Text)
      {
        textBox.Text = "";
        textBox.Focus();
        return;
      }
      var selectionLength = textBox.SelectionLength;
      var selectionStart = textBox.SelectionStart;
      // With the caret at the start and nothing selected, nothing precedes the caret, so the text
      // is kept.
      if (selectionStart == 0 && selectionLength == 0)
      {
        textBox.Focus();
        textBox.SelectionStart = selectionStart;
        textBox.SelectionLength = selectionLength;
      }
      else
      {
        // A selection is deleted as a whole; otherwise the character before the caret is removed.
        // For example, "123" with the caret at 2 becomes "13".
        if (selectionLength != 0)
        {
          oldValue = oldValue.Substring(0, selectionStart) +
                     oldValue.Substring(selectionStart + selectionLength);
        }
        else
        {
          oldValue = oldValue.Substring(0, selectionStart - 1) +
                     oldValue.Substring(selectionStart + selectionLength);
        }
        if (oldValue == "")
        {
          textBox.Text = "";
          textBox.Focus();
        }
        else if (oldValue.StartsWith("."))
        {
          // Deleting the "0" of "0.5" with the caret at 1 leaves ".5". It is restored to "0.5" and
          // the caret is put at 1.
          oldValue = "0" + oldValue;
          if (max != -1)
          {
            double newValue = Convert.ToDouble(oldValue);
            if (newValue > max)
            {
              textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
              textBox.Focus();
              textBox.SelectionStart = textBox.Text.Length;
              textBox.SelectionLength = 0;
              return;
            }
          }
          textBox.Text = oldValue;
          textBox.Focus();
          textBox.SelectionStart = 1;
          textBox.SelectionLength = 0;
        }
        else
        {
          // Deleting "1" from "105" leaves "05", which becomes "5". Deleting "1" from "10.5"
          // leaves "0.5", which is kept.
          if (oldValue.StartsWith("0") && !oldValue.StartsWith("0.") && oldValue != "0")
          {
            while (oldValue.StartsWith("0") && !oldValue.StartsWith("0.") && oldValue != "0")
            {
              oldValue = oldValue.Substring(1);
            }
          }
          if (max != -1)
          {
            double newValue = Convert.ToDouble(oldValue);
            if (newValue > max)
            {
              textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
              textBox.Focus();
              textBox.SelectionStart = textBox.Text.Length;
              textBox.SelectionLength = 0;
              return;
            }
          }
          textBox.Text = oldValue;
          textBox.Focus();
          if (selectionStart != 0)
          {
            // After a selection is removed, the caret stays at the selection start; after a
            // single-character delete, it moves back one place.
            textBox.SelectionStart = selectionLength != 0 ? selectionStart : selectionStart - 1;
          }

          textBox.SelectionLength = 0;
        }
      }
    }

    /// <summary>
    /// Backspace for whole-number fields. It follows HandleRemoveForNumber without handling a
    /// point, so "105" with the caret at 1 gives "05" and then "5".
    /// </summary>
    public static void HandleRemoveForNatureNumber(TextBox textBox, Int64 max = -1)
    {
      if (textBox == null || textBox.IsReadOnly || !textBox.IsEnabled) return;
      var oldValue = textBox.Text;
      if (String.IsNullOrWhiteSpace(oldValue))
      {
        textBox.Focus();
        return;
      }
      else if (textBox.SelectedText == textBox.Text)
      {
        textBox.Text = "";
        textBox.Focus();
        return;
      }
      var selectionLength = textBox.SelectionLength;
      var selectionStart = textBox.SelectionStart;
      if (selectionLength == 0 && selectionStart == 0)
      {
        textBox.Focus();
        textBox.SelectionStart = selectionStart;
        textBox.SelectionLength = selectionLength;
      }
      else
      {
        if (selectionLength != 0)
        {
          oldValue = oldValue.Substring(0, selectionStart) +
                     oldValue.Substring(selectionStart + selectionLength);
        }
        else
        {
          oldValue = oldValue.Substring(0, selectionStart - 1) +
                     oldValue.Substring(selectionStart + selectionLength);
        }
        if (oldValue == "")
        {
          textBox.Text = "";
          textBox.Focus();
        }
        else
        {
          if (oldValue.StartsWith("0") && oldValue != "0")
          {
            while (oldValue.StartsWith("0") && oldValue != "0")
            {
              oldValue = oldValue.Substring(1);
            }
          }
          if (max != -1)
          {
            var newValue = Convert.ToInt64(oldValue);
            if (newValue > max)
            {
              textBox.Text = Convert.ToString(max);
              textBox.Focus();
              textBox.SelectionStart = textBox.Text.Length;
              textBox.SelectionLength = 0;
              return;
            }
          }
          textBox.Text = oldValue;
          textBox.Focus();
          if (selectionStart != 0)
          {
            textBox.SelectionStart = selectionLength != 0 ? selectionStart : selectionStart - 1;
          }

          textBox.SelectionLength = 0;
        }
      }
    }

    /// <summary>
    /// A point typed into an empty or fully selected box becomes "0." with the caret at the end.
    /// </summary>
    private static void HandleDotInputWhenTextBoxIsEmpty(TextBox textBox)
    {
      textBox.Text = "0.";
      textBox.Focus();
      textBox.SelectionStart = 2;
      textBox.SelectionLength = 0;
    }

    /// <summary>
    /// True when more than two characters follow the first point. For example, "1.234" gives true
    /// and "1.23" gives false.
    /// </summary>
    private static bool IsDecimalDigitsExceed(string text)
    {
      if (text.Contains("."))
      {
        if (text.Substring(text.IndexOf(".") + 1).Length > 2)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Backspace maps to "-" and Ok to "Ok"; the digits, C and Point map to their characters. Any
    /// other enum value throws ArgumentOutOfRangeException.
    /// </summary>
    public static String ByKeyBoardValue(ByKeyBoard byKeyBoard)
    {
      switch (byKeyBoard)
      {
        case ByKeyBoard.D1:
          return "1";
        case ByKeyBoard.D2:
          return "2";
        case ByKeyBoard.D3:
          return "3";
        case ByKeyBoard.D4:
          return "4";
        case ByKeyBoard.D5:
          return "5";
        case ByKeyBoard.D6:
          return "6";
        case ByKeyBoard.D7:
          return "7";
        case ByKeyBoard.D8:
          return "8";
        case ByKeyBoard.D9:
          return "9";
        case ByKeyBoard.D0:
          return "0";
        case ByKeyBoard.Backspace:
          return "-";
        case ByKeyBoard.Ok:
          return "Ok";
        case ByKeyBoard.C:
          return "C";
        case ByKeyBoard.Point:
          return ".";
        default:
          throw new ArgumentOutOfRangeException(nameof(byKeyBoard), byKeyBoard, null);
      }
    }

    /// <summary>
    /// The identifiers match the ByKeyBoard names except Ok, so IsKeyboard("Ok") returns false.
    /// </summary>
    public static bool IsKeyboard(String uid)
    {
      if (uid == "D1" || uid == "D2" || uid == "D3" || uid == "D4" || uid == "D5" ||
          uid == "D6" || uid == "D7" || uid == "D8" || uid == "D9" || uid == "D0" ||
          uid == "Point" || uid == "C" || uid == "Backspace")
      {
        return true;
      }
      else return false;
    }
  }
}
