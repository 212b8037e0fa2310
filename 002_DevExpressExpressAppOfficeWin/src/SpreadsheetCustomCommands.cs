/*
 * Spreadsheet commands that adapt saving, opening and view settings for embedded editors. The
 * empty save command turns Save into a no-op. The custom save command copies the workbook into a
 * parent control as XLSX and marks the parent modified. The custom open command either loads a
 * document and flags the control as modified or falls back to the standard open. The remaining
 * commands keep their base behaviour but are disabled whenever the spreadsheet control is
 * read-only.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.Spreadsheet;
using DevExpress.Utils.Commands;
using DevExpress.XtraEditors;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Commands;
using DevExpress.XtraSpreadsheet.Native.PackageProtection;

namespace DevExpress.ExpressApp.Office.Win {
	/// <summary>
	/// ExecuteCore is empty, so Save skips SaveDocumentCommand's own save step.
	/// </summary>
	public class SpreadsheetEmptySaveDocumentCommand : SaveDocumentCommand {
		public SpreadsheetEmptySaveDocumentCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore() { }
	}
	public class SpreadsheetCustomSaveDocumentCommand : SaveDocumentCommand {
		SpreadsheetControl parentControl;
		public SpreadsheetCustomSaveDocumentCommand(ISpreadsheetControl control, SpreadsheetControl parentControl)
			: base(control) {
			this.parentControl = parentControl;
		}
		protected override void ExecuteCore() {
			SpreadsheetControl control = (SpreadsheetControl)Control;
			// The workbook reaches the parent by being serialized to XLSX in memory and loaded
			// from there, not by handing over a reference.
			using(MemoryStream stream = new MemoryStream()) {
				control.SaveDocument(stream, DocumentFormat.Xlsx);
				// Rewinding is required: after SaveDocument the stream position sits at the end,
				// and LoadDocument would otherwise read from there and find no data.
				stream.Position = 0;
				parentControl.LoadDocument(stream, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
			}
			// As in the rich-edit save, the parent's Modified flag is queued to run later on its
			// thread, while this control's flag is cleared immediately.
			parentControl.BeginInvoke((Action)(() => {
				parentControl.Modified = true;
			}));
			control.Modified = false;
		}
	}
	/// <summary>
	/// Open command whose behaviour depends on excludeSave: when it is false, the control loads a
	/// document itself and is then flagged modified; when it is true, the standard
	/// OpenDocumentCommand logic runs.
	/// </summary>
	public class SpreadsheetCustomLoadDocumentCommand : OpenDocumentCommand {
		private bool excludeSave;
		public SpreadsheetCustomLoadDocumentCommand(ISpreadsheetControl control, bool excludeSave) : base(control) {
			this.excludeSave = excludeSave;
		}
		protected override void ExecuteCore(ICommandUIState state) {
			// Unlike the rich-edit open command, this branch queues the Modified flag without
			// checking LoadDocument's result.
			if(!excludeSave) {
				SpreadsheetControl xlsControl = (SpreadsheetControl)Control;
				this.CheckExecutedAtUIThread();
				InnerControl.LoadDocument();
				xlsControl.BeginInvoke((Action)(() => {
					xlsControl.Modified = true;
				}));
			}
			else {
				base.ExecuteCore(state);
			}
		}
		/// <summary>
		/// The read-only check runs after the base has set the state, so it overrides whatever the
		/// base decided; every command below repeats the same override.
		/// </summary>
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
			if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
	/// <summary>
	/// The gridline, heading, formula and zoom commands that follow differ only in their base
	/// class; each keeps the base state and forces Enabled to false on a read-only
	/// SpreadsheetControl.
	/// </summary>
	public class CustomPageSetupPrintGridlinesCommand : PageSetupPrintGridlinesCommand {
		public CustomPageSetupPrintGridlinesCommand(ISpreadsheetControl control) : base(control) { }
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			// The as-cast yields null for a control that is not a SpreadsheetControl, and in that
			// case the base state is left unchanged.
			SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
			if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
	public class CustomViewShowGridlinesCommand : ViewShowGridlinesCommand {
		public CustomViewShowGridlinesCommand(ISpreadsheetControl control) : base(control) { }
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
			if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
	public class CustomViewShowHeadingsCommand : ViewShowHeadingsCommand {
		public CustomViewShowHeadingsCommand(ISpreadsheetControl control) : base(control) { }
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
			if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
	public class CustomPageSetupPrintHeadingsCommand : PageSetupPrintHeadingsCommand {
		public CustomPageSetupPrintHeadingsCommand(ISpreadsheetControl control) : base(control) { }
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
			if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
	public class CustomViewShowFormulasCommand : ViewShowFormulasCommand {
		public CustomViewShowFormulasCommand(ISpreadsheetControl control) : base(control) { }
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
			if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
	public class CustomViewZoomCommand : ViewZoomCommand {
		public CustomViewZoomCommand(ISpreadsheetControl control) : base(control) { }
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
			if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
	public class CustomViewZoomInCommand : ViewZoomInCommand {
		public CustomViewZoomInCommand(ISpreadsheetControl control) : base(control) { }
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
			if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
	public class CustomViewZoomOutCommand : ViewZoomOutCommand {
		public CustomViewZoomOutCommand(ISpreadsheetControl control) : base(control) { }
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
			if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
	public class CustomViewZoom100PercentCommand : ViewZoom100PercentCommand {
		public CustomViewZoom100PercentCommand(ISpreadsheetControl control) : base(control) { }
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
			if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
}
