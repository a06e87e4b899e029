/// <summary>
/// Holds a shared static string-to-int dictionary, null until something assigns it.
/// </summary>
internal class LookupTable {
    internal static global::System.Collections.Generic.Dictionary<string, int> Entries;
}
