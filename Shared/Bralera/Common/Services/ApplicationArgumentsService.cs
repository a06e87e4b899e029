using Bralera.Common.Services.Abstracts;

namespace Bralera.Common.Services
{
    /// <summary>
    /// Holds the command-line arguments the program was started with.
    /// </summary>
    public class ApplicationArgumentsService : IApplicationArgumentsService
    {
        private readonly string[] arguments;

        public ApplicationArgumentsService(string[] arguments)
        {
            this.arguments = arguments;
        }
    }
}
