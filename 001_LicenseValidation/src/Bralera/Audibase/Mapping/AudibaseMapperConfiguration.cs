using AutoMapper;

namespace Bralera.Audibase.Mapping
{
    /// <summary>
    /// Configuration of the "Audibase" mapper.
    /// </summary>
    public static class AudibaseMapperConfiguration
    {
        public static MapperConfiguration CreateConfiguration()
        {
            return new MapperConfiguration(configuration => { });
        }
    }
}
