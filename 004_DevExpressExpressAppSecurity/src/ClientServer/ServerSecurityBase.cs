/*
 * Empty abstract class whose Obsolete attribute with true turns any use into a compile error.
 */
using System;
using DevExpress.ExpressApp.Security;
namespace DevExpress.ExpressApp.Security.ClientServer {
    [Obsolete("This type is not used anymore.", true)]
    public abstract class ServerSecurityBase {
        protected ServerSecurityBase() {
        }
    }
}
