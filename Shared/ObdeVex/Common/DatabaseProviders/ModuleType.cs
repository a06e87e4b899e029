namespace ObdeVex.Common.DatabaseProviders
{
    /// <summary>
    /// Which module's data the program works with: all, audiometry or tympanometry.
    /// </summary>
    public enum ModuleType
    {
        All,
        Aud,
        Tym
    }
}
