namespace Rules
{
    /// <summary>
    /// Numbered lookup of the engine's hidden strings and switches. The table behind the numbers
    /// is not part of this source, so no string is returned: every lookup throws, and every
    /// switch answers no, which keeps the licence refused.
    /// </summary>
    internal static class StringLookup
    {
        internal static string gkoeM1ldU(int index)
        {
            throw new System.NotSupportedException("Hidden string " + index + " is not available.");
        }

        internal static string GetString(int index)
        {
            return gkoeM1ldU(index);
        }

        internal static bool IsEnabled(int index)
        {
            return false;
        }

        /// <summary>
        /// The 16-byte MD5 digest, the one the signature's DigestInfo carries.
        /// </summary>
        internal static byte[] QWtocWPwk(byte[] data)
        {
            return System.Security.Cryptography.MD5.HashData(data);
        }
    }
}
