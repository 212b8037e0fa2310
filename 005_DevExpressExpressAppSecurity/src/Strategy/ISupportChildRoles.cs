/*
 * Contract for a named role that exposes both its child roles and its parent roles.
 */
using System.Collections.Generic;


namespace DevExpress.ExpressApp.Security.Strategy {
    public interface ISupportChildRoles {
        string Name { get; }
        IEnumerable<ISecurityRole> ChildRoles { get; }
        IEnumerable<ISecurityRole> ParentRoles { get; }
    }
}
