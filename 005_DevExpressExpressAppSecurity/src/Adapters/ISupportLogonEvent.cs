/*
 * Contract exposing one event for logging on and one for logging off.
 */
using System;

namespace DevExpress.ExpressApp.Security.Adapters {
    public interface ISupportLogonEvent {
        event EventHandler<LoggingOnEventArgs> LoggingOn;
        event EventHandler<EventArgs> LoggingOff;
    }
}
