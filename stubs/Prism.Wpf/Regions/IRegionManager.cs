// Stand-in for Prism's Prism.Regions.IRegionManager (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using System;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }
}
