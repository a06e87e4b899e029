namespace ResourceStrings
{
    /// <summary>
    /// Hidden strings, the digest and the cipher factory of the licence engine. Strings come from
    /// a numbered table that is not part of this source, so each lookup throws.
    /// </summary>
    internal static class AesProvider
    {
        internal static string gkoeM1ldU(int index)
        {
            return Rules.StringLookup.gkoeM1ldU(index);
        }

        internal static byte[] QWtocWPwk(byte[] data)
        {
            return Rules.StringLookup.QWtocWPwk(data);
        }

        internal static System.Security.Cryptography.SymmetricAlgorithm Create()
        {
            return System.Security.Cryptography.Aes.Create();
        }
    }
}
