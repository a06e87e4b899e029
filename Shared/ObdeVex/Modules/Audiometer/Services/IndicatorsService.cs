namespace ObdeVex.Modules.Audiometer.Services
{
    public class IndicatorsService : IIndicatorsService
    {
    }
}
