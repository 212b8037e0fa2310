/*
 * Finds the rich text property editors of the detail view behind an object view: the view itself
 * if it is a detail view, or, for a list view in list-and-detail mode, its edit frame's detail
 * view.
 */
using DevExpress.ExpressApp;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Office.Win {
	internal static class RichTextPropertyEditorHelper {
		public static IEnumerable<RichTextPropertyEditor> GetRichTextPropertyEditors(ObjectView objectView) {
			List<RichTextPropertyEditor> result = new List<RichTextPropertyEditor>();
			DetailView detailView = GetDetailView(objectView);
			if(detailView != null) {
				result.AddRange(GetRichEditPropertyEditors(detailView));
			}
			return result;
		}
		public static DetailView GetDetailView(ObjectView objectView) {
			DetailView result = objectView as DetailView;
			if(objectView is ListView) {
				ListView listView = objectView as ListView;
				// Any other list view, or one without an edit frame, leaves result null, so the
				// caller gets an empty list.
				if(listView.Model.MasterDetailMode == MasterDetailMode.ListViewAndDetailView && listView.EditFrame != null) {
					result = listView.EditFrame.View as DetailView;
				}
			}
			return result;
		}
		private static IEnumerable<RichTextPropertyEditor> GetRichEditPropertyEditors(DetailView view) {
			return view.GetItems<RichTextPropertyEditor>();
		}
	}
}
