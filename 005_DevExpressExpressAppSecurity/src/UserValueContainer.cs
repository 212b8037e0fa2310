/*
 * Holds two settable strings, Tag and Data, and has no other behavior.
 */
namespace DevExpress.ExpressApp.Security {
    public class UserValueContainer {
        public string Tag { get; set; }
        public string Data { get; set; }
    }
}
