using Prism.Events;

namespace ObdeVex.Common.Services
{
    /// <summary>
    /// Published when the program exits, before its container is disposed.
    /// </summary>
    public class OnAppExitBeforeDisposing : PubSubEvent
    {
    }
}
