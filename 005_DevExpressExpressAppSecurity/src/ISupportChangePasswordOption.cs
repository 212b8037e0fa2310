/*
 * Reports whether changing the password is supported.
 */
namespace DevExpress.ExpressApp.Security {
    public interface ISupportChangePasswordOption {
        bool IsSupportChangePassword { get; }
    }
}
