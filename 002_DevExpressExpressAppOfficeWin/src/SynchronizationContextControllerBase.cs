/*
 * Base for detail-view controllers that pair a controller of type T in the outer frame with the T
 * controller inside each nested list or detail editor, handing each pair to
 * SynchronizeControllers. Nested list editors whose edit frame is not yet available are hooked to
 * ControlCreated and paired at that point.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;

namespace DevExpress.ExpressApp.Office.Win {
    public abstract class SynchronizationContextControllerBase<T> : ObjectViewController where T : Controller {
        public SynchronizationContextControllerBase() {
            // Restricting activation to detail views is what makes the DetailView cast in
            // OnActivated valid.
            TargetViewType = ViewType.DetailView;
        }
        protected override void OnActivated() {
            base.OnActivated();
            DetailView detailView = ((DetailView)View);
            T masterController = Frame.GetController<T>();
            if(masterController != null) {
                foreach(ListPropertyEditor lpe in detailView.GetItems<ListPropertyEditor>()) {
                    if(lpe.ListView?.EditFrame != null) {
                        SetObjectForNestedController(masterController, lpe.ListView?.EditFrame);
                    }
                    else {
                        lpe.ControlCreated += (s, e) => {
                            // The edit frame is read again when the event fires; if it is still
                            // null, SetObjectForNestedController does nothing.
                            SetObjectForNestedController(masterController, lpe.ListView?.EditFrame);
                        };
                    }
                }
                foreach(DetailPropertyEditor dpe in detailView.GetItems<DetailPropertyEditor>()) {
                    SetObjectForNestedController(masterController, dpe.Frame);
                }
            }
        }
        private void SetObjectForNestedController(T masterController, Frame nestedFrame) {
            if(nestedFrame != null) {
                Frame frame = nestedFrame;
                // A list view that has an edit frame is paired through that edit frame rather than
                // through the outer nested frame.
                if(nestedFrame.View is ListView listView && listView.EditFrame != null) {
                        frame = listView.EditFrame;
                }
                T nestedController = frame.GetController<T>();
                if(nestedController != null && masterController != null) {
                    SynchronizeControllers(masterController, nestedController);
                }
            }
        }
        protected abstract void SynchronizeControllers(T masterController, T nestedController);
    }
}
