namespace Bralera.DataProvider.AmpliDb.Shared.Contracts;

public static class MySqlHelpers
{
    /// <summary>
    /// A MySQL collation: utf8mb4 holds four-byte characters, and comparisons ignore case.
    /// </summary>
    public const string Utf8MultiByte4UnicodeCaseInsensitiveFormat = "utf8mb4_unicode_ci";
}
