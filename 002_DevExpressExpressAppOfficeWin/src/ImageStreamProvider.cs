/*
 * Passes mail merge options, and optionally a data list and type info, straight to
 * ImageStreamProviderBase, which does all the work.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.XtraRichEdit;
namespace DevExpress.ExpressApp.Office.Win {
	public class ImageStreamProvider : ImageStreamProviderBase {
		public ImageStreamProvider(RichEditMailMergeOptions mailMerge) : base(mailMerge) { }
		public ImageStreamProvider(RichEditMailMergeOptions mailMerge, System.Collections.IList dataSource, ITypeInfo typeInfo) : base(mailMerge, dataSource, typeInfo) { }
	}
}
