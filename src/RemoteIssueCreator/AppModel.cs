/*
 * Registers a debug log for this component once, on first use of the class, and exposes its
 * stream.
 */
using Solrovan;
using Solrovan.Sys;

namespace RemoteIssueCreator
{
    public static class AppModel
    {
        static AppModel()
        {
            var debug_log_impl = D23Environment.DebugLogImpl;
            // Without an implementation, DebugLog stays null, so callers use ?. on it.
            if (debug_log_impl == null)
                return;
            debug_log_impl.Register("RemoteIssueCreator", string.Empty, true);
            DebugLog = new D2LogStream(debug_log_impl, "RemoteIssueCreator");
        }

        public static D2LogStream DebugLog { get; }
    }
}
