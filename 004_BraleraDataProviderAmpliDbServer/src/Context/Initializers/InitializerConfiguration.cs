/*
 * Base for SQL initializer scripts; the default name is the concrete class name.
 */
namespace Bralera.DataProvider.AmpliDbServer.Context.Initializers
{
    internal abstract class InitializerConfiguration
    {
        internal abstract string InitializerSchema { get; }

        internal virtual string InitializerName => GetType().Name;
    }
}
