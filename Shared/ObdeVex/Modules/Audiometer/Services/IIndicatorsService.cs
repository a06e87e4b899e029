namespace ObdeVex.Modules.Audiometer.Services
{
    public interface IIndicatorsService
    {
    }
}
