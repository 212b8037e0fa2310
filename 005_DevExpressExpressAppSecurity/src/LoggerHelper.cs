/*
 * Decides whether security tracing is active. The first time verbose tracing is on and the logger
 * has no writers, it installs a tracing log writer.
 */
using DevExpress.ExpressApp.MiddleTier;
using static DevExpress.Persistent.Base.Tracing;
using System.ComponentModel;
using System.Diagnostics;
namespace DevExpress.ExpressApp.Security {
    [DXHelpExcludeAttribute(true)]
    public static class LoggerHelper {
        static LoggerHelper() {
            Enable = true;
        }
        public static bool Enable { get; set; }
        static bool IsInitialized { get; set; }
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public static bool CheckModeAndRegistryLogger() {
            bool value = false;
            // Once set up, tracing stays on only while the logger still holds at least one writer.
            if(IsInitialized && Logger.Instance is Logger && ((Logger)Logger.Instance).LogWriters.Count != 0) {
                value = true;
            }
            else if(Enable && Tracer.VerbositySwitch.Level == TraceLevel.Verbose && Logger.Instance is Logger && ((Logger)Logger.Instance).LogWriters.Count == 0) {
                ((Logger)Logger.Instance).LogWriters.Add(new ExpressAppTracingLogWriter());
#pragma warning disable 618, 612
				// Also raises the strategy's trace level to verbose and marks setup as done, so
				// later calls take the first branch.
				SecurityStrategy.TraceLevel = TraceLevel.Verbose;
#pragma warning restore 618, 612
				IsInitialized = true;
                value = true;
            }
            return value;
        }
    }
}
