/*
 * Serializable permission with no state of its own; its Operation is a fixed constant.
 */
using System;
namespace DevExpress.ExpressApp.Security {
    [Serializable]
    public class IsAdministratorPermission : IOperationPermission {
        public string Operation {
            get { return ""; }
        }
    }
}
