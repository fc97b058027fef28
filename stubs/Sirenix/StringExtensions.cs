// Stand-in for Sirenix.Utilities.StringExtensions (Odin's utility library): the string helper the code calls, as working code.
namespace Sirenix.Utilities
{
    public static class StringExtensions
    {
        /// <summary>True when the text is null, empty or only white space.</summary>
        public static bool IsNullOrWhitespace(this string str) => string.IsNullOrWhiteSpace(str);
    }
}
