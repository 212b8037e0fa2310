/*
 * Reports the security system mode in effect for an object space.
 */
namespace DevExpress.ExpressApp.Security {
    public interface ISupportDiagnostic {
        SecuritySystemMode GetSecuritySystemMode(DevExpress.ExpressApp.IObjectSpace objectSpace);
    }
}
