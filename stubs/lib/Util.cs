// Stand-in for the maker's util library, which can't be had here: only the members that the URL
// handler calls.
using System.Security;

namespace com.sap.nw.nwbc.util
{
    /// <summary>
    /// Extensions of <see cref="string"/>.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True when the text is neither null nor empty.
        /// </summary>
        public static bool IsSet(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The text as a read-only <see cref="SecureString"/>.
        /// </summary>
        public static SecureString AsSecureString(this string value)
        {
            var result = new SecureString();
            foreach (char c in value)
            {
                result.AppendChar(c);
            }
            result.MakeReadOnly();
            return result;
        }
    }
}

namespace com.sap.nw.nwbc.util.info
{
    /// <summary>
    /// Facts about this build.
    /// </summary>
    public static class BasicSystemInformation
    {
        /// <summary>
        /// True in a Debug build.
        /// </summary>
#if DEBUG
        public static bool IsDebugBuild => true;
#else
        public static bool IsDebugBuild => false;
#endif
    }
}
