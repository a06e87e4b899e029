namespace Runtime.Handles
{
    /// <summary>
    /// Type references by metadata token. The tokens name types in hidden data, so resolving
    /// fails.
    /// </summary>
    internal class HandleResolver
    {
        internal static System.RuntimeTypeHandle GetTypeHandle(int token)
        {
            throw new System.NotSupportedException("Type token " + token + " is not available.");
        }
    }
}
