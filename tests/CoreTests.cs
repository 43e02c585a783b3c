/*
 * Unit tests for the value checkers, User, CountryList, ExchangeRatesData and UserCaptcha, run
 * without the server. Check turns a checker's verdict into the name of the Strings resource whose
 * text the checker returned, so each row names its expected message by nameof and holds in any
 * resource language. Messages that match no resource, such as a text given to the constructor or a
 * formatted one, are compared as they are.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelroVex.Common.Resources;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.Common.ApiDataModel.ExchangeApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;
using Calvalin.BelroVex.ValueCheckers;
using Xunit;

namespace BelroVex.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Runs the checker and returns the resource name of its message, or null when it accepts.
        /// </summary>
        private static string Check<T>(BaseValueChecker<T> checker, T value)
        {
            // Status and message must agree: Correct exactly when there is no message.
            var result = checker.GetValueError(value);
            Assert.Equal(result.ErrorMessage == null ? ValueStatus.Correct : ValueStatus.Error, result.Status);
            if (result.ErrorMessage == null)
                return null;
            // Only the static string properties of Strings are compared, and the first whose
            // current value equals the message gives its name.
            var names = typeof(Strings).GetProperties().Where(p => p.PropertyType == typeof(string));
            return names.Where(p => (string)p.GetValue(null) == result.ErrorMessage).Select(p => p.Name).FirstOrDefault() ?? result.ErrorMessage;
        }

        /// <summary>
        /// Whitespace counts as empty; a currency letter must be followed by digits only, and the
        /// letter may be lower case.
        /// </summary>
        [Theory]
        [InlineData(" ", nameof(Strings.YouMustEnterAnAccount))]
        [InlineData("X12345", nameof(Strings.IncorrectAccountString))]
        [InlineData("U", nameof(Strings.IncorrectAccountString))]
        [InlineData("U12a4", nameof(Strings.IncorrectAccountString))]
        [InlineData("u1234567", null)]
        public void AccountChecker_NeedsCurrencyLetterAndNumber(string value, string expected)
        {
            Assert.Equal(expected, Check(new AccountChecker(), value));
        }

        /// <summary>
        /// A comma is accepted as the decimal point and two points are malformed; 32 digits lie
        /// beyond the range of the decimal type.
        /// </summary>
        [Theory]
        [InlineData("", nameof(Strings.EmptyAmountField))]
        [InlineData("1.2.3", nameof(Strings.IncorrectAmount))]
        [InlineData("99999999999999999999999999999999", nameof(Strings.TheAmountYouHaveEnteredIsTooBig))]
        [InlineData("12,5", null)]
        public void DecimalStringChecker_TellsEmptyMalformedAndTooBig(string value, string expected)
        {
            Assert.Equal(expected, Check(new DecimalStringChecker(), value));
        }

        /// <summary>
        /// The minimum itself is refused, since 2,5 equals 2.5; the expected text is the formatted
        /// message, which Check returns as it is because no resource holds it. Above a minimum of
        /// 0, 0.01 passes.
        /// </summary>
        [Theory]
        [InlineData("2.5", "2,5", true)]
        [InlineData("0", "0.01", false)]
        public void AmountChecker_RefusesTheMinimumItself(string min, string value, bool refused)
        {
            var checker = new AmountChecker(decimal.Parse(min, CultureInfo.InvariantCulture));
            Assert.Equal(refused ? string.Format(Strings.AmountMustBeNotLessOrEqualThan, min) : null, Check(checker, value));
        }

        [Fact]
        public void AmountChecker_ReportsFormatErrorFirst()
        {
            // Text that is no number gets the format message before any comparison with the
            // minimum.
            Assert.Equal(nameof(Strings.IncorrectAmount), Check(new AmountChecker(5), "abc"));
        }

        /// <summary>
        /// An empty string passes, while a space is not a digit.
        /// </summary>
        [Theory]
        [InlineData("", null)]
        [InlineData("12 3", nameof(Strings.InputStringMustContainOnlyDigits))]
        public void DigitStringChecker_AllowsOnlyDigits(string value, string expected)
        {
            Assert.Equal(expected, Check(new DigitStringChecker(), value));
        }

        /// <summary>
        /// Spaces and tabs alone count as empty, and the message is the one given to the
        /// constructor.
        /// </summary>
        [Theory]
        [InlineData(" \t", "empty!")]
        [InlineData(" a", null)]
        public void EmptyStringChecker_UsesGivenMessage(string value, string expected)
        {
            Assert.Equal(expected, Check(new EmptyStringChecker("empty!"), value));
        }

        /// <summary>
        /// The digits must fit an int: eleven nines are too big, while 2147483647, int.MaxValue,
        /// passes.
        /// </summary>
        [Theory]
        [InlineData("", nameof(Strings.YouMustSpecifyYourMemberId))]
        [InlineData("12a", nameof(Strings.MemberIdMustContainOnlyDigits))]
        [InlineData("99999999999", nameof(Strings.IncorrectMemberId))]
        [InlineData("2147483647", null)]
        public void MemberIdChecker_NeedsAnIntOfDigits(string value, string expected)
        {
            Assert.Equal(expected, Check(new MemberIdChecker(), value));
        }

        /// <summary>
        /// Only the length is judged: 100 spaces pass, 101 are too long, and only the empty string
        /// counts as missing.
        /// </summary>
        [Theory]
        [InlineData(0, nameof(Strings.YouMustSpecifyYourAccountPassword))]
        [InlineData(101, nameof(Strings.MaximumPasswordLengthIsSetToCharacters))]
        [InlineData(100, null)]
        public void PasswordChecker_LimitsLength(int length, string expected)
        {
            Assert.Equal(expected, Check(new PasswordChecker(), new string(' ', length)));
        }

        [Fact]
        public void CompoundStringChecker_FirstAddedFailureWins()
        {
            // Checkers run in the order added and the first failure is reported: empty input stops
            // at the first, x passes it and fails the digit check, 42 passes all three.
            var compound = new CompoundStringChecker();
            compound.AddChecker(new EmptyStringChecker("first"));
            compound.AddChecker(new DigitStringChecker());
            compound.AddChecker(new EmptyStringChecker("last"));
            Assert.Equal("first", Check(compound, ""));
            Assert.Equal(nameof(Strings.InputStringMustContainOnlyDigits), Check(compound, "x"));
            Assert.Null(Check(compound, "42"));
        }

        [Fact]
        public void User_FindsAccountsByCurrencyInItsOrder_AndOwnAccountsIgnoringCase()
        {
            // The leading letter picks the currency in either case, so G3 matches neither of the
            // currencies asked for.
            var user = new User { Accounts = new[] { "U1", "e2", "G3", "U4" }.Select(a => new Account { AccountName = a }).ToList() };
            // Results follow the order of the currencies given, then the user's own order within
            // each.
            Assert.Equal(new[] { "e2", "U1", "U4" }, user.GetAccountsByCurrency(AccountCurrency.Eur, AccountCurrency.Usd).Select(a => a.AccountName));
            Assert.True(user.IsUserAccount("u1"));
            Assert.False(user.IsUserAccount("U5"));
        }

        [Fact]
        public void CountryList_Countries_RebuildsTheList()
        {
            var list = new CountryList { Countries = new Dictionary<string, string> { { "1", "Aland" }, { "7", "Borduria" } } };
            // Assigning Countries replaces the earlier entries instead of adding to them, and a
            // country's ToString gives its name.
            list.Countries = new Dictionary<string, string> { { "3", "Cascadia" } };
            Assert.Equal("3 Cascadia", list.CountriesList.Select(c => c.CountryCode + " " + c).Single());
        }

        [Fact]
        public void ExchangeRatesData_ExchangeRates_ParsesKnownDirections()
        {
            // Keys are matched to ExchangeDirection ignoring case, and a key with no direction,
            // usd_yen, is dropped.
            var data = new ExchangeRatesData { ExchangeRates = new Dictionary<string, double> { { "usd_eur", 0.9 }, { "Btc_Gold", 2 }, { "usd_yen", 150 } } };
            Assert.Equal(new Dictionary<ExchangeDirection, double> { { ExchangeDirection.Usd_Eur, 0.9 }, { ExchangeDirection.Btc_Gold, 2 } }, data.Rates);
            data.ExchangeRates = null;
            Assert.Null(data.Rates);
            // Two keys that differ only by case map to one direction and throw ArgumentException.
            Assert.Throws<ArgumentException>(() => data.ExchangeRates = new Dictionary<string, double> { { "usd_eur", 1 }, { "USD_EUR", 2 } });
        }

        /// <summary>
        /// The sid is appended with ? or, when the URL already has a query, with &amp;; no URL
        /// gives no full URL.
        /// </summary>
        [Theory]
        [InlineData("http://host/captcha", "abc", "http://host/captcha?sid=abc")]
        [InlineData("http://host/captcha?size=2", "abc", "http://host/captcha?size=2&sid=abc")]
        [InlineData(null, "abc", null)]
        public void UserCaptcha_FullCaptchaUrl_AddsSid(string url, string sid, string expected)
        {
            Assert.Equal(expected, new UserCaptcha { CaptchaUrl = url, Sid = sid }.FullCaptchaUrl);
        }
    }
}
