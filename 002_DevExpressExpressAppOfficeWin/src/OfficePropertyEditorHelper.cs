/*
 * Collects the office property editors shown for an object view. A detail view is searched
 * directly. A list view contributes the detail view of its edit frame, but only when it runs in
 * list-and-detail mode. Any other view yields an empty sequence.
 */
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
namespace DevExpress.ExpressApp.Office.Win {
    static class OfficePropertyEditorHelper {
        public static IEnumerable<IOfficePropertyEditor> GetOfficePropertyEditors(ObjectView objectView) {
            List<IOfficePropertyEditor> result = new List<IOfficePropertyEditor>();
            DetailView detailView = GetDetailView(objectView);
            if(detailView != null) {
                result.AddRange(GetRichEditPropertyEditors(detailView));
            }
            return result;
        }
        public static DetailView GetDetailView(ObjectView objectView) {
            DetailView view = objectView as DetailView;
            // A list view without an edit frame, or in another master-detail mode, returns null,
            // so callers get no editors.
            if(objectView is ListView) {
                ListView listView = objectView as ListView;
                if(listView.Model.MasterDetailMode == MasterDetailMode.ListViewAndDetailView
                    && listView.EditFrame != null)
                {
                    view = listView.EditFrame.View as DetailView;
                }
            }
            return view;
        }
        static IEnumerable<IOfficePropertyEditor> GetRichEditPropertyEditors(DetailView view) {
            return view.GetItems<IOfficePropertyEditor>();
        }
    }
}
