/*
 * A permission whose state reports whether it is granted.
 */
namespace DevExpress.ExpressApp.Security {
    public interface IStatePermission {
        bool IsGranted { get; }
    }
}
