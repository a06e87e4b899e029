namespace Bralera.DataProvider.Api;

/// <summary>A test taken within a session.</summary>
public interface ITest
{
}
