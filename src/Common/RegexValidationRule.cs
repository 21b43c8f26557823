/*
 * Checks a bound value against a regular expression for WPF data validation. Validate reads the
 * properties on every call, so a pattern, message or options set after construction apply from the
 * next check on.
 */
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows;
using System.Globalization;

namespace VStart.Common
{
    public class RegexValidationRule : ValidationRule
    {
        #region Fields
        private string _errorMessage;
        private RegexOptions _regexOptions = RegexOptions.None;
        private string _regexText;
        #endregion

        #region Properties

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public RegexOptions RegexOptions
        {
            get { return _regexOptions; }
            set { _regexOptions = value; }
        }

        public string RegexText
        {
            get { return _regexText; }
            set { _regexText = value; }
        }
        #endregion
        #region << Constructors >> 
        public RegexValidationRule() { }

        //constructor
        public RegexValidationRule(string regexText)
        {
            RegexText = regexText;
        }
        //constructor
        public RegexValidationRule(string regexText, string errorMessage)
            : this(regexText)
        {
            ErrorMessage = errorMessage;
        }
        //constructor
        public RegexValidationRule(string regexText, string errorMessage, RegexOptions regexOptions)
            : this(regexText, errorMessage)
        {
            this.RegexOptions = regexOptions;
        }
        #endregion

        #region << Methods >>
        //validate method
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The result starts as valid, so a null or empty RegexText turns the rule off.
            ValidationResult result = ValidationResult.ValidResult;

            if (!string.IsNullOrEmpty(RegexText))
            {
                // A value that is not a string, null included, is tested as an empty string, so
                // any pattern that can match empty text lets it pass.
                string inputText = value as string ?? string.Empty;

                // IsMatch succeeds on a match anywhere in the text unless the pattern is anchored
                // with ^ and $; for example the pattern \d accepts "a1".
                if (!Regex.IsMatch(inputText, RegexText, RegexOptions))
                {
                    // The error content is ErrorMessage exactly as set, so it stays null when no
                    // message was given.
                    result = new ValidationResult(false, ErrorMessage);
                }
            }
            return result;
        }
        #endregion

    }
}
