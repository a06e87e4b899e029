using Bralera.Common.Services.Abstracts;

namespace ObdeVex.Common.Tools.WPF
{
    public class DispatcherInvokeProxy : IDispatcherInvokeProxy
    {
    }
}
