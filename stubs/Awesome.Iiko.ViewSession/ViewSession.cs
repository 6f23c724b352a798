// Stand-in for Awesome.Iiko.ViewSession (not served by any registry): the plugin only creates a session
// and keeps it in its container; nothing of it is called, so it attaches to nothing.
using Awesome.Iiko.ViewSession.Enums;

namespace Awesome.Iiko.ViewSession.Enums
{
    public enum ProcessAttachingType
    {
        Auto
    }
}

namespace Awesome.Iiko.ViewSession
{
    public interface IViewSession
    {
    }

    public class ViewSession : IViewSession
    {
        public ViewSession(ProcessAttachingType attachingType)
        {
        }
    }
}
