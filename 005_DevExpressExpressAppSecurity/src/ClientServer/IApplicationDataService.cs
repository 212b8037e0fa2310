/*
 * Contract exposing a Committing event that carries data service operation arguments.
 */
using System;

namespace DevExpress.ExpressApp.Security.ClientServer {
    public interface IApplicationDataService {
        event EventHandler<DataServiceOperationEventArgs> Committing;
    }
}
