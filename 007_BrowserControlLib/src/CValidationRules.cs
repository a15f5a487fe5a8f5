/*
 * Static checks on search input: one flags any character from a fixed blocklist, the other accepts
 * only strings made entirely of digits.
 */
using System.Text.RegularExpressions;
namespace BrowserControlLib
{
    public static class CValidationRules
    {
        private static readonly char[] NotAllowedCharactersInSearchParams = "=&<>\"';".ToCharArray();
        public static bool ContainsIllegalCharactersForSearchParams(string pStringToBeValidated)
        {
            return pStringToBeValidated.IndexOfAny(NotAllowedCharactersInSearchParams) != -1;
        }
        public static bool StringContainsOnlyNumbers(string pStringToBeValidated)
        {
            // An empty string returns false, because the pattern needs at least one digit.
            return Regex.IsMatch(pStringToBeValidated, @"^\d+$");
        }
    }
}
