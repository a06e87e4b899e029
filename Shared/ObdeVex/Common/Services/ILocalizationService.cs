namespace ObdeVex.Common.Services
{
    public interface ILocalizationService
    {
    }
}
