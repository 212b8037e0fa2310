// Stand-in for design-time helpers (collection converter and editor) and the data-source resolver used by the column-name list.
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace DevExpress.Utils.Design {
	public class CollectionTypeConverter : CollectionConverter { }
	public class DXCollectionEditorBase : UITypeEditor { }
}

namespace DevExpress.Data.Helpers {
	public static class MasterDetailHelper {
		// The list that dataSource and dataMember name (a DataSet's table, an IListSource's list, a list property); the binding context is not needed for that.
		public static IList GetDataSource(BindingContext bindingContext, object dataSource, string dataMember) {
			return dataSource == null ? null : ListBindingHelper.GetList(dataSource, dataMember ?? string.Empty) as IList;
		}
	}
}
