using System;
using DevExpress.ExpressApp.MiddleTier;

namespace DevExpress.ExpressApp.Security.ClientServer {
    /// <summary>
    /// Passes on the entries up to its level (system entries always) to the inner logger.
    /// </summary>
    public class FilterLogger : ILogger {
        private readonly LogLevel level;
        private readonly ILogger logger;
        public FilterLogger(LogLevel level, ILogger logger) {
            Guard.ArgumentNotNull(logger, "logger");
            this.level = level;
            this.logger = logger;
        }
        public void Log(string message, LogLevel messageLevel, int id) {
            if(messageLevel == LogLevel.System || (messageLevel != LogLevel.None && messageLevel <= level)) {
                logger.Log(message, messageLevel, id);
            }
        }
    }
    /// <summary>
    /// Raised around an operation of a data service (a commit, for instance).
    /// </summary>
    public class DataServiceOperationEventArgs : EventArgs {
        public DataServiceOperationEventArgs(IObjectSpace objectSpace) {
            ObjectSpace = objectSpace;
        }
        public IObjectSpace ObjectSpace { get; private set; }
    }
}
