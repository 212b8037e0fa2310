/*
 * Security exception for failed password changes, built from a SecurityExceptionId and also
 * restorable from serialized data.
 */
using System.Runtime.Serialization;
using DevExpress.ExpressApp.Localization;

namespace DevExpress.ExpressApp.Security {
    public class ChangePasswordException : UserFriendlySecurityException {
        protected ChangePasswordException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public ChangePasswordException(SecurityExceptionId exceptionId) : base(exceptionId) { }
    }
}
