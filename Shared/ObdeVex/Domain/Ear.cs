namespace ObdeVex.Domain
{
    /// <summary>
    /// Left is the zero value, so an unset, non-nullable Ear reads as Left.
    /// </summary>
    public enum Ear
    {
        Left,
        Right,
        AsControl
    }
}
