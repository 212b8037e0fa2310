/*
 * A type operation permission with granted state, narrowed to a named member.
 */
namespace DevExpress.ExpressApp.Security {
    public interface IMemberStatePermission : ITypeOperationPermission, IOperationPermission, IStatePermission {
        string MemberName { get; }
    }
}
