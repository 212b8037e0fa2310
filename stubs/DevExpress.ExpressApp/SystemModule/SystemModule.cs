// Stand-in for the framework's system module and its diagnostic controller.
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp.SystemModule {
	public sealed class SystemModule : ModuleBase {
		protected override IEnumerable<Type> GetDeclaredControllerTypes() { return new[] { typeof(DiagnosticInfoController) }; }
	}

	// A single-choice "Diagnostic Info" action on every view; other controllers add their items to it.
	public class DiagnosticInfoController : ViewController {
		public DiagnosticInfoController() {
			DiagnosticInfoAction = new SingleChoiceAction(this, "DiagnosticInfo", "Diagnostic") {
				Caption = "Diagnostic Info",
				ItemType = SingleChoiceActionItemType.ItemIsOperation
			};
		}
		public SingleChoiceAction DiagnosticInfoAction { get; private set; }
	}

	public class NavigationItemNodeGenerator : ModelNodesGeneratorBase { }
}
