// Stand-in for the desktop host's system module: the form style option, the popup form, the print action and the user's answer to a confirmation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraBars.Ribbon {
	public enum RibbonFormStyle { Standard, Ribbon }
}

namespace DevExpress.XtraPrinting {
	// A control that hands printing an object of its own to print.
	public interface IBasePrintableProvider {
		object GetIPrintableImplementer();
	}
}

namespace DevExpress.ExpressApp.Win.Templates {
	// A modal window that shows a popup view.
	public class PopupForm : Form, IFrameTemplate { }
}

namespace DevExpress.ExpressApp.Win.SystemModule {
	public interface IModelOptionsWin : IModelOptions {
		RibbonFormStyle FormStyle { get; set; }
	}

	// Every desktop application has it (WinApplication adds it).
	public sealed class SystemWindowsFormsModule : ModuleBase {
		public override void ExtendModelInterfaces(ModelInterfaceExtenders extenders) {
			base.ExtendModelInterfaces(extenders);
			extenders.Add<IModelOptions, IModelOptionsWin>();
		}
		protected override IEnumerable<Type> GetDeclaredControllerTypes() { return new[] { typeof(PrintingController), typeof(ChangePasswordController) }; }
	}

	public class PrintingEventArgs : EventArgs {
		public PrintingEventArgs(object printable) { Printable = printable; }
		public object Printable { get; private set; }
	}
	// The print action of a detail view with printable items: the item's control gives its printable object to printing.
	// Printing itself is not part of this build: a Printing handler gets the object, else the user is told.
	public class PrintingController : ViewController<DetailView> {
		public PrintingController() {
			PrintAction = new SimpleAction(this, "Print", "Print") { Caption = "Print" };
			PrintAction.Execute += (s, e) => Print();
		}
		public SimpleAction PrintAction { get; private set; }
		protected override void OnViewControlsCreated() {
			base.OnViewControlsCreated();
			PrintAction.Active["HasPrintableItems"] = View.GetItems<IPrintableViewItem>().Count > 0;
		}
		// The focused printable item, else the first one with a control.
		public object Print() {
			List<ViewItem> items = View.GetItems<IPrintableViewItem>().OfType<ViewItem>().Where(i => i.Control is IBasePrintableProvider).ToList();
			ViewItem item = items.FirstOrDefault(i => i.Control is Control && ((Control)i.Control).ContainsFocus) ?? items.FirstOrDefault();
			if(item == null) return null;
			object printable = ((IBasePrintableProvider)item.Control).GetIPrintableImplementer();
			if(Printing != null) Printing(this, new PrintingEventArgs(printable));
			else Application.ShowViewStrategy.ShowMessage("Printing is not part of this build.", InformationType.Warning);
			return printable;
		}
		public event EventHandler<PrintingEventArgs> Printing;
	}
}

namespace DevExpress.ExpressApp.Win {
	public partial class WinApplication {
		// Asks a yes/no/cancel question; a test may replace it.
		public static Func<ConfirmationType, ConfirmationResult> AskConfirmationHandler = type => {
			string text = type == ConfirmationType.NeedSaveChanges ? "Do you want to save the changes?" : "Do you want to cancel the changes?";
			DialogResult result = MessageBox.Show(text, "Confirm", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
			return result == DialogResult.Yes ? ConfirmationResult.Yes : result == DialogResult.No ? ConfirmationResult.No : ConfirmationResult.Cancel;
		};
		public WinApplication() { Modules.Add(new SystemWindowsFormsModule()); }
		public bool RibbonStyle { get { return ((IModelOptionsWin)Model.Options).FormStyle == RibbonFormStyle.Ribbon; } }
		// The modules' business classes (their exported persistent types), as a data type is chosen from them.
		public IList<Type> BusinessClasses { get { return Modules.SelectMany(m => m.GetExportedTypes()).Where(t => !t.IsAbstract && TypesInfo.FindTypeInfo(t).IsPersistent).Distinct().OrderBy(t => t.FullName).ToList(); } }
		public override ConfirmationResult AskConfirmation(ConfirmationType confirmationType) { return AskConfirmationHandler(confirmationType); }
	}
}
