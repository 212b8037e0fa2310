// Stand-in for the framework's frame templates, nested frames, view-change hooks of controllers and the confirmation question.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Editors;

namespace DevExpress.ExpressApp.Templates {
	// The window (form) that shows a frame.
	public interface IFrameTemplate { }
	// A control that shows a view (an MDI document, for instance).
	public interface IViewHolder {
		View View { get; }
	}
}

namespace DevExpress.ExpressApp {
	public enum ConfirmationType { NeedSaveChanges, CancelChanges }
	public enum ConfirmationResult { Yes, No, Cancel }

	public partial class Frame {
		object template;
		// The form that shows the frame (a main window, a detail form, a popup form).
		public object Template {
			get { return template; }
			set {
				if(ReferenceEquals(template, value)) return;
				template = value;
				if(TemplateChanged != null) TemplateChanged(this, EventArgs.Empty);
			}
		}
		public event EventHandler TemplateChanged;
		public IEnumerable<Controller> GetControllers(Type type) { return controllers.Where(type.IsInstanceOfType).ToList(); }
	}

	// The frame of a view shown inside a view item of another view.
	public class NestedFrame : Frame {
		public NestedFrame(XafApplication application, TemplateContext context, ViewItem viewItem, IEnumerable<Controller> controllers)
			: base(application, context, controllers) {
			ViewItem = viewItem;
		}
		public ViewItem ViewItem { get; private set; }
	}

	public partial class ViewController {
		// Called whenever the controller's view is replaced; the old view's controls count as destroyed.
		void OnViewAssigned(View oldView) {
			if(oldView != null && oldView.IsControlCreated) OnViewControlsDestroying();
			OnViewChanged();
		}
		protected virtual void OnViewChanged() { }
		protected virtual void OnViewControlsDestroying() { }
	}

	public class ObjectViewController : ViewController<ObjectView> { }

	public partial class XafApplication {
		readonly DevExpress.ExpressApp.Editors.EditorDescriptorsFactory editorDescriptors = new DevExpress.ExpressApp.Editors.EditorDescriptorsFactory();
		// The property editors the modules registered (ModuleBase.RegisterEditorDescriptors).
		public DevExpress.ExpressApp.Editors.EditorDescriptorsFactory EditorDescriptors { get { return editorDescriptors; } }
		// Asks the user; an application without a user interface answers No.
		public virtual ConfirmationResult AskConfirmation(ConfirmationType confirmationType) { return ConfirmationResult.No; }
	}
}
