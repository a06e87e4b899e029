using System.Threading.Tasks;
using System.IO;

namespace AsyncPluggableProtocol
{
    /// <summary>
    /// Defines a Protocol
    /// </summary>
    public interface IProtocol
    {
        string Name { get; }
        /// <summary>
        /// Returns the content for the requested URL as a stream.
        /// </summary>
        Task<Stream> GetStreamAsync(string url);
    }
}
