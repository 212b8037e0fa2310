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
				ListView ListView = objectView as ListView;
				if(ListView.Model.MasterDetailMode == MasterDetailMode.ListViewAndDetailView && ListView.EditFrame != null) {
					result = ListView.EditFrame.View as DetailView;
				}
			}
			return result;
		}
		private static IEnumerable<SpreadsheetPropertyEditor> GetSpreadsheetEditors(DetailView view) {
			return view.GetItems<SpreadsheetPropertyEditor>();
		}
	}
}
