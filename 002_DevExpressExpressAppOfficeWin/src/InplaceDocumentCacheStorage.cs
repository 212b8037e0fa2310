/*
 * Declares a concrete subclass of InplaceDocumentCacheStorageBase that adds no members of its own,
 * so every behaviour it shows is inherited from the base class.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.PropertyEditors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Security;
using DevExpress.Utils;
using DevExpress.Xpo.DB;
using DevExpress.XtraEditors;
using DevExpress.XtraRichEdit;
using DevExpress.Xpo.Helpers;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.XtraSpreadsheet;
using DevExpress.Office.Utils;

namespace DevExpress.ExpressApp.Office.Win {
	public class InplaceDocumentCacheStorage : InplaceDocumentCacheStorageBase {		
	}
}
