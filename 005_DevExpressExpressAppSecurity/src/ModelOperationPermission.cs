/*
 * Permission fixed to the Write operation; the base accepts it because Write is the only supported
 * operation.
 */
using System;
using System.Collections.Generic;
namespace DevExpress.ExpressApp.Security {
    [Serializable]
    public class ModelOperationPermission : OperationPermissionBase {
        public ModelOperationPermission()
            : base("Write") {
        }
        public override IList<string> GetSupportedOperations() {
            return new string[] { "Write" };
        }
    }
}
