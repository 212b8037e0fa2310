/*
 * A permission with granted state that is tied to a role name.
 */
namespace DevExpress.ExpressApp.Security {
    public interface IOperationStatePermission : IStatePermission {
        string RoleName { get; }
    }
}
