namespace ObdeVex.Modules.Tympanometer.Services
{
    /// <summary>
    /// Declares no members, so implementers need provide nothing.
    /// </summary>
    public interface IAudiometrySettingsService
    {
    }
}
