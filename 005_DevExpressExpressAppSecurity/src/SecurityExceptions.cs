/*
 * Defines the exceptions that the security system raises when a logon or a password change is
 * refused, and the localizer that supplies their default English texts.
 * UserFriendlySecurityException gets its message from SecurityExceptionResourceLocalizer by id and
 * keeps that id; AuthenticationException keeps the name of the refused user. Both classes write
 * their extra value into serialization data in GetObjectData and read it back in their protected
 * constructor, so the key strings in each pair must stay equal.
 */
using System;
using System.Runtime.Serialization;
using DevExpress.ExpressApp.Localization;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// A security error whose message is meant for the user; the text comes from
    /// SecurityExceptionResourceLocalizer.
    /// </summary>
    [Serializable]
    public class UserFriendlySecurityException : UserFriendlyException {
        /// <summary>
        /// The message is resolved once, when the exception is built, so it is in the language
        /// active at that moment.
        /// </summary>
        public UserFriendlySecurityException(SecurityExceptionId exceptionId)
            : base(ExceptionLocalizerTemplate<SecurityExceptionResourceLocalizer, SecurityExceptionId>.GetExceptionMessage(exceptionId)) {
            ExceptionId = exceptionId;
        }
        protected UserFriendlySecurityException(SerializationInfo info, StreamingContext context) : base(info, context) {
            // The id travels as an Int32 under "ExceptionId", the key written in GetObjectData,
            // and is cast back to the enum here.
            ExceptionId = (SecurityExceptionId)info.GetInt32("ExceptionId");
        }
        public SecurityExceptionId ExceptionId { get; private set; }
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("ExceptionId", (int)ExceptionId);
        }
    }
    /// <summary>
    /// Logon refused for the named user.
    /// </summary>
    [Serializable]
    public class AuthenticationException : Exception {
        /// <summary>
        /// userName may be null; SecurityStrategy.Logon passes null when authentication finds no
        /// user at all.
        /// </summary>
        public AuthenticationException(string userName, string message) : base(message) {
            UserName = userName;
        }
        protected AuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) {
            // Reads the "UserName" entry written by GetObjectData below; renaming either key
            // breaks deserialization.
            UserName = info.GetString("UserName");
        }
        public string UserName { get; private set; }
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("UserName", UserName);
        }
    }
    /// <summary>
    /// Texts of the security exceptions. The resource named here is not shipped, so the texts
    /// below are used.
    /// </summary>
    public class SecurityExceptionResourceLocalizer : XafResourceLocalizer<SecurityExceptionId> {
        protected override IXafResourceManagerParameters GetXafResourceManagerParameters() {
            return new XafResourceManagerParameters("Exceptions.Security", "DevExpress.ExpressApp.Security.Resources.SecurityExceptions", string.Empty, GetType().Assembly);
        }
        /// <summary>
        /// Ids with no case here fall through to the base localizer's default text.
        /// </summary>
        protected override string GetDefaultString(SecurityExceptionId id) {
            switch(id) {
                case SecurityExceptionId.LoginFailed: return "Login failed.";
                case SecurityExceptionId.NewPasswordIsEqualToOldPassword: return "The new password must differ from the old one.";
                case SecurityExceptionId.OldPasswordIsWrong: return "The old password is wrong.";
                case SecurityExceptionId.PasswordsAreDifferent: return "The new password and its confirmation differ.";
                case SecurityExceptionId.RetypeTheInformation: return "The user name or the password is wrong. Retype them and try again.";
                case SecurityExceptionId.UserNameIsEmpty: return "The user name must not be empty.";
                case SecurityExceptionId.LastAdmin: return "The last administrator cannot be removed.";
                case SecurityExceptionId.UnableToReadCurrentUserData: return "The data of the current user cannot be read.";
                default: return base.GetDefaultString(id);
            }
        }
    }
}
