using Bralera.Common.Services.Abstracts;
using Prism.Ioc;

namespace ObdeVex.Common.Services
{
    /// <summary>
    /// Hands the program's container on to the classes that are given this wrapper.
    /// </summary>
    public class ContainerProvierWrapper : IContainerProvierWrapper
    {
        private readonly IContainerProvider containerProvider;

        public ContainerProvierWrapper(IContainerProvider containerProvider)
        {
            this.containerProvider = containerProvider;
        }
    }
}
