/*
 * Supplies localized server security log messages from the ServerLogMessages resources in this
 * assembly, exposed through a single shared instance.
 */
using System.ComponentModel;
using DevExpress.ExpressApp.Localization;
namespace DevExpress.ExpressApp.Security {
    [DisplayName("Server Security Log Localizer")]
	public class ServerSecurityLogLocalizer : XafResourceLocalizer<ServerSecurityLogMessagesId> {
        /// <summary>
        /// Created once at type initialization; Active returns this same instance every time.
        /// </summary>
        private static readonly ServerSecurityLogLocalizer localizer = new ServerSecurityLogLocalizer();
        protected override IXafResourceManagerParameters GetXafResourceManagerParameters() {
            return new XafResourceManagerParameters("ServerLog", "DevExpress.ExpressApp.Security.Resources.ServerLogMessages", string.Empty, GetType().Assembly);
        }
        public static ServerSecurityLogLocalizer Active {
            get { return localizer; }
        }
    }
}
