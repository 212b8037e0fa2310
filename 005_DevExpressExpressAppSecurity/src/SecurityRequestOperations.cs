/*
 * The flag values are distinct powers of two, so Read | Write is 3.
 */
using System;

namespace DevExpress.ExpressApp.Security {
    [Flags]
    public enum SecurityRequestOperations { Read = 1, Write = 2, Delete = 4, Create = 8 }
}
