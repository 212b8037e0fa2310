/*
 * Finds the user object whose UserName equals the name of an authenticated identity passed to
 * Setup.
 */
using System;
using System.Security.Principal;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security;

namespace DevExpress.ExpressApp.Security {
    public class IdentityAuthenticationProvider : IIdentityAuthenticationProvider, IAuthenticationProvider {
        string userName;
        Type userType;
        public IdentityAuthenticationProvider(Type userType) {
            this.userType = userType;
        }
        public object Authenticate(IObjectSpace objectSpace) {
            // Before Setup, or after Setup with an unauthenticated identity, the lookup runs with
            // a null user name.
            return objectSpace.FindObject(userType, new BinaryOperator("UserName", userName));
        }
        public void Setup(params object[] args) {
            if(args.Length != 1) {
                throw new NotSupportedException(string.Format("The {0} method requires only {1} parameters", "Setup", 1));
            }
            // The single argument must cast to IIdentity, or an InvalidCastException is thrown.
            if(((IIdentity)args[0]).IsAuthenticated) {
                userName = ((IIdentity)args[0]).Name;
            } else {
                userName = null;
            }
        }
    }
}
