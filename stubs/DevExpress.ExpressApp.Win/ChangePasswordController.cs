// Stand-in for the framework's password change on the desktop: Change My Password on the user's own details, and a new password asked at logon while ChangePasswordOnFirstLogon is set.
using System.Windows.Forms;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base.Security;

namespace DevExpress.ExpressApp.Win.SystemModule {
	public class ChangePasswordController : ViewController<DetailView> {
		public ChangePasswordController() {
			ChangeMyPasswordAction = new SimpleAction(this, "ChangeMyPassword", "Edit") { Caption = "Change My Password" };
			ChangeMyPasswordAction.Execute += (s, e) => ShowChangePassword(Application, new ChangePasswordParameters(), ObjectSpace, e.ShowViewParameters);
		}
		public SimpleAction ChangeMyPasswordAction { get; private set; }
		// Only on the logged-on user's own detail view, and when the logon supports a password change.
		protected override void OnViewChanged() {
			base.OnViewChanged();
			View view = ((ViewController)this).View;
			var security = SecuritySystem.Instance as SecurityStrategy;
			var option = security != null ? security.Authentication as ISupportChangePasswordOption : null;
			Active["IsCurrentUser"] = view != null && option != null && option.IsSupportChangePassword && security.IsCurrentUser(view.ObjectSpace, view.CurrentObject);
		}
		// The parameters in a popup with OK and Cancel; OK refuses each mistake with the security's message, else sets the new password
		// in an object space of its own and reloads the given one (the user's details).
		public static void ShowChangePassword(XafApplication application, ChangePasswordOnLogonParameters parameters, IObjectSpace objectSpace, ShowViewParameters show) {
			var dialog = application.CreateController<DialogController>();
			dialog.Accepting += (s, e) => {
				using(IObjectSpace own = application.CreateObjectSpace()) ChangePassword(parameters, own);
				if(objectSpace != null) objectSpace.Refresh();
			};
			show.CreatedView = application.CreateDetailView(new NonPersistentObjectSpace(application.TypesInfo), parameters, true);
			show.TargetWindow = TargetWindow.NewWindow;
			show.Context = TemplateContext.PopupWindow;
			show.Controllers.Add(dialog);
		}
		static void ChangePassword(ChangePasswordOnLogonParameters parameters, IObjectSpace objectSpace) {
			var user = (IAuthenticationStandardUser)objectSpace.GetObjectByKey(SecuritySystem.UserType, SecuritySystem.CurrentUserId);
			var change = parameters as ChangePasswordParameters;
			if(change != null && !user.ComparePassword(change.OldPassword)) throw new ChangePasswordException(SecurityExceptionId.OldPasswordIsWrong);
			if((parameters.NewPassword ?? "") != (parameters.ConfirmPassword ?? "")) throw new ChangePasswordException(SecurityExceptionId.PasswordsAreDifferent);
			if(user.ComparePassword(parameters.NewPassword)) throw new ChangePasswordException(SecurityExceptionId.NewPasswordIsEqualToOldPassword);
			user.SetPassword(parameters.NewPassword);
			user.ChangePasswordOnFirstLogon = false;
			objectSpace.CommitChanges();
		}
		// At logon of a user whose ChangePasswordOnFirstLogon is set, a popup over the main window asks for the new password.
		public static void AskAtLogon(WinApplication application) {
			var user = SecuritySystem.CurrentUser as IAuthenticationStandardUser;
			if(user == null || !user.ChangePasswordOnFirstLogon) return;
			var show = new ShowViewParameters();
			ShowChangePassword(application, new ChangePasswordOnLogonParameters(), null, show);
			application.ShowViewStrategy.ShowView(show, null);
			var form = (Form)show.CreatedView.Frame.Template;
			if(!form.IsMdiChild) form.Owner = application.MainForm;
		}
	}
}
