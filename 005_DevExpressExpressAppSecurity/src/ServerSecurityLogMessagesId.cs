/*
 * Names security log messages for permission checks, type lookups and results, with values
 * counting up from zero.
 */
namespace DevExpress.ExpressApp.Security {
    public enum ServerSecurityLogMessagesId {
        IsGrantedMessage,
        Permission,
        PermissionRequest,
        MemberNavigate,
        CannotObtainType,
        IncompatibleTypes,
        CannotFindTypeInfo,
        OperationStarted,
        Result,
    }
}
