/*
 * Creates select-data security, either without context or for a given object space.
 */
namespace DevExpress.ExpressApp.Security {
    public interface ISelectDataSecurityProvider {
        ISelectDataSecurity CreateSelectDataSecurity();
        ISelectDataSecurity CreateSelectDataSecurity(DevExpress.ExpressApp.IObjectSpace objectSpace);
    }
}
