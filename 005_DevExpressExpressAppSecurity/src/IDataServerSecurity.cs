/*
 * Joins four security interfaces and adds an untyped logon-parameter setter.
 */
namespace DevExpress.ExpressApp.Security {
    public interface IDataServerSecurity : ISelectDataSecurityProvider, IRequestSecurityStrategy, IRequestSecurity, ISecurityStrategyBase {
        void SetLogonParameters(object logonParameters);
    }
}
