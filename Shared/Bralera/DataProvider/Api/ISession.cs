namespace Bralera.DataProvider.Api;

/// <summary>A session that tests are taken in.</summary>
public interface ISession
{
}
