namespace ObdeVex.Common.DatabaseProviders
{
    public interface IDatabaseProvider
    {
    }
}
