using System.Text.RegularExpressions;

namespace TrackAndMonitor.Helpers
{
    public static class Validations
    {
        /// <summary>
        /// An Australian mobile number: 04 and eight digits, or +61 / 61 and 4 and eight digits; spaces,
        /// dashes, dots and brackets are ignored. For example "0412 345 678" and "+61 412 345 678".
        /// </summary>
        public static bool IsValidAUMobile(string number)
            => number != null && Regex.IsMatch(Regex.Replace(number, @"[\s\-.()]", ""), @"^(?:\+?61|0)4\d{8}$");

        /// <summary>
        /// A single address of the form name@domain.tld, without spaces.
        /// </summary>
        public static bool IsValidEmail(string email)
            => email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }
}
