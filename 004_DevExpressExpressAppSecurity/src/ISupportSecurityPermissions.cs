/*
 * Declares permission access as a sequence of groups of operation permissions.
 */
using System.Collections.Generic;
namespace DevExpress.ExpressApp.Security {
	public interface ISupportSecurityPermissions {
		IEnumerable<IEnumerable<IOperationPermission>> GetSecurityPermissions();
	}
}
