/*
 * Rich-edit open command that is disabled on read-only editors and, after a successful load, flags
 * the editor as modified.
 */
using System;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.XtraRichEdit;
using DevExpress.Utils.Commands;
using DevExpress.ExpressApp.Win.Utils.Commands;

namespace DevExpress.ExpressApp.Office.Win {
	public class CustomLoadDocumentCommand : LoadDocumentCommand {
		public CustomLoadDocumentCommand(IRichEditControl control)
			: base(control) {
		}
		protected override void ExecuteCore() {
			RichEditControl richEditControl = (RichEditControl)Control;
			this.CheckExecutedAtUIThread();
			if(InnerControl.LoadDocument())
				richEditControl.BeginInvoke((Action)(() => {
				richEditControl.Modified = true;
			}));
		}
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			RichEditControl richEditControl = Control as RichEditControl;
			if(richEditControl != null && richEditControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
}
