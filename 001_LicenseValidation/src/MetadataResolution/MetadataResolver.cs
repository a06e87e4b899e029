namespace MetadataResolution
{
    /// <summary>
    /// Resolves type references hidden behind metadata tokens. The token table is not part of
    /// this source, so no type is resolved.
    /// </summary>
    internal static class MetadataResolver
    {
        internal static System.RuntimeTypeHandle ResolveTypeHandle(int token)
        {
            throw new System.NotSupportedException("Hidden type reference " + token + " is not available.");
        }
    }
}
