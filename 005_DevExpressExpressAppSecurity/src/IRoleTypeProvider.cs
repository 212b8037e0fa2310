/*
 * Reports the Type used for role objects.
 */
using System;
namespace DevExpress.ExpressApp.Security {
    public interface IRoleTypeProvider {
        Type RoleType { get; }
    }
}
