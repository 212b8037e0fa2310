/*
 * Declares how grants from several roles merge, and which security error occurred, such as a
 * failed login or a password mismatch.
 */
namespace DevExpress.ExpressApp.Security {
    public enum RolesMergingMode { GrantedInAnyRole, GrantedInAllRoles }
    public enum SecurityExceptionId { LoginFailed, NewPasswordIsEqualToOldPassword, OldPasswordIsWrong, PasswordsAreDifferent, RetypeTheInformation, UserNameIsEmpty, LastAdmin, UnableToReadCurrentUserData }
}
