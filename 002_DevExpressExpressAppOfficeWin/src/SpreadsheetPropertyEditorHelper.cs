/*
 * Finds the spreadsheet property editors of the detail view behind an object view: the view itself
 * if it is a detail view, or, for a list view in list-and-detail mode, its edit frame's detail
 * view.
 */
using DevExpress.ExpressApp;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Office.Win {
	internal static class SpreadsheetPropertyEditorHelper {
		public static IEnumerable<SpreadsheetPropertyEditor> GetSpreadsheetPropertyEditors(ObjectView objectView) {
			List<SpreadsheetPropertyEditor> result = new List<SpreadsheetPropertyEditor>();
			DetailView detailView = GetDetailView(objectView);
			if(detailView != null) {
				result.AddRange(GetSpreadsheetEditors(detailView));
			}
			return result;
		}
		public static DetailView GetDetailView(ObjectView objectView) {
			DetailView result = objectView as DetailView;
			if(objectView is ListView) {
				ListView listView = objectView as ListView;
				// Any other list view leaves result null, which yields an empty editor list.
				if(listView.Model.MasterDetailMode == MasterDetailMode.ListViewAndDetailView && listView.EditFrame != null) {
					result = listView.EditFrame.View as DetailView;
				}
			}
			return result;
		}
		private static IEnumerable<SpreadsheetPropertyEditor> GetSpreadsheetEditors(DetailView view) {
			return view.GetItems<SpreadsheetPropertyEditor>();
		}
	}
}
