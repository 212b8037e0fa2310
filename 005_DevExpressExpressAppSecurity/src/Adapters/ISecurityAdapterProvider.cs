/*
 * For object spaces it can handle, gives each space an integer scope key and creates security
 * adapters.
 */
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Security.Adapters {    
    public interface ISecurityAdapterProvider {
        int GetScopeKey(IObjectSpace objectSpace);
        ISecurityAdapter CreateSecurityAdapter();
        bool CanHandle(IObjectSpace objectSpace);
    }
}
