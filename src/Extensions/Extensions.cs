/*
 * Holds SC<T>, which keeps one T per closed type, built when that type is first initialised, and
 * FormatWith, a string.Format shortcut.
 */
namespace BrateRex.Qx.Extensions
{
    /// <summary>
    /// One shared instance of T.
    /// </summary>
    public static class SC<T> where T : new()
    {
        private static readonly T instance = new T();

        public static T I { get { return instance; } }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// For example, "{0}-{1}".FormatWith("A", 3) gives "A-3". Too few args throws
        /// FormatException.
        /// </summary>
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
