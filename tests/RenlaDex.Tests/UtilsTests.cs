/*
 * Checks property copying in BeanUtils, rounding and formatting in MathCalculateUtil, and the text
 * rules in InputCheck.
 */
using RenlaDex.common;
using RenlaDex.common.annotation;
using RenlaDex.common.utils;
using Xunit;

namespace RenlaDex.Tests
{
    public class UtilsTests
    {
        public class Row
        {
            public string Name { get; set; }

            public double? Money { get; set; }

            [IgnoreCopy]
            public string Shown { get; set; }
        }

        [Fact]
        public void CopyPropertiesSkipsIgnoreCopyAndNullValues()
        {
            Row target = new Row { Name = "old", Money = 5, Shown = "kept" };
            // The source's null Money does not overwrite 5, and Shown, marked IgnoreCopy, keeps
            // its old value.
            BeanUtils.CopyProperties(new Row { Name = "new", Shown = "copied?" }, target);
            Assert.Equal(("new", 5d, "kept"), (target.Name, target.Money.Value, target.Shown));
        }

        [Fact]
        public void MathCalculateUtilRoundsHalvesAwayFromZero()
        {
            // Halves are rounded away from zero: 2.5 becomes 3 and -1.25 becomes -1.3, where
            // banker's rounding would give 2 and -1.2.
            Assert.Equal(3d, MathCalculateUtil.Round(2.5, 0));
            Assert.Equal(-1.3, MathCalculateUtil.Round(-1.25, 1));
            // RoundAsString drops trailing zeros, so 1.499 becomes 1.50 and then "1.5". The
            // Exactly forms keep every decimal place, two by default.
            Assert.Equal("1.5", MathCalculateUtil.RoundAsString(1.499, 2));
            Assert.Equal("12.50", 12.5.RoundAsStringWithDecimalExactly());
            Assert.Equal("3.142", MathCalculateUtil.RoundAsStringWithDecimalExactly(3.14159, 3));
        }

        [Theory]
        [InlineData("13812345678", true, true, true, false)]
        [InlineData("1381234567", false, true, true, false)]
        [InlineData("shop01", false, false, true, true)]
        [InlineData("01shop", false, false, true, false)]
        [InlineData("shop 01", false, false, false, false)]
        public void InputCheckRules(string text, bool mobile, bool number, bool numberAndLetter, bool userName)
        {
            // A mobile number needs 11 digits, a user name must start with a letter, and a space
            // fails every rule.
            Assert.Equal(mobile, InputCheck.MobilePhoneCheck(text));
            Assert.Equal(number, InputCheck.NatureNumberCheck(text));
            Assert.Equal(numberAndLetter, InputCheck.NatureNumberAndLetterCheck(text));
            Assert.Equal(userName, InputCheck.UserNameCheck(text));
        }

        [Theory]
        [InlineData("12.5", "12.5")]
        [InlineData("a.5.1x", "0.51")]
        [InlineData(null, "")]
        public void MakeDoubleValueKeepsDigitsAndTheFirstPoint(string text, string expected)
        {
            // "a.5.1x" keeps 5, the first point and 1, giving .51, which is written with a leading
            // 0. Null gives an empty string.
            Assert.Equal(expected, InputCheck.MakeDoubleValue(text));
        }
    }
}
