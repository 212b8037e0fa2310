// Stand-in for the framework's office parts that need the rich-text engine: the mail-merge image provider and the merge-and-preview controller base with its cache.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.Office.Services;
using DevExpress.Persistent.Base;
using DevExpress.XtraRichEdit;

namespace DevExpress.ExpressApp.Office {
	using DocumentFormat = DevExpress.XtraRichEdit.DocumentFormat;
	// Resolves dbimg://<Member> to the image of that member of the record being merged (an Image as PNG bytes).
	public class ImageStreamProviderBase : IUriStreamProvider {
		public const string UriPrefix = "dbimg://";
		readonly RichEditMailMergeOptions mailMerge;
		public ImageStreamProviderBase(RichEditMailMergeOptions mailMerge) { this.mailMerge = mailMerge; }
		public ImageStreamProviderBase(RichEditMailMergeOptions mailMerge, IList dataSource, ITypeInfo typeInfo) : this(mailMerge) { DataSource = dataSource; TypeInfo = typeInfo; }
		public ITypeInfo TypeInfo { get; set; }
		public IList DataSource { get; set; }
		public Stream GetStream(string uri) {
			if(uri == null || !uri.StartsWith(UriPrefix, StringComparison.OrdinalIgnoreCase) || TypeInfo == null || DataSource == null) return null;
			int record = mailMerge.ActiveRecord;
			IMemberInfo member = TypeInfo.FindMember(uri.Substring(UriPrefix.Length));
			if(member == null || record < 0 || record >= DataSource.Count) return null;
			object value = member.GetValue(DataSource[record]);
			Image image = value as Image;
			if(image != null) {
				var stream = new MemoryStream();
				image.Save(stream, ImageFormat.Png);
				stream.Position = 0;
				return stream;
			}
			byte[] bytes = value as byte[];
			return bytes != null ? new MemoryStream(bytes) : null;
		}
	}

	// A "Show in Document" action on views of objects that have mail-merge templates: the selected objects are merged into the chosen
	// template (one copy per object) and the merged document is shown. A merge is kept in the cache until log-off.
	public abstract class RichTextShowInDocumentControllerBase : ObjectViewController {
		static readonly InplaceDocumentCacheStorageBase cache = new InplaceDocumentCacheStorageBase();
		protected RichTextShowInDocumentControllerBase() {
			ShowInDocumentAction = new SingleChoiceAction(this, "ShowInDocument", "RecordEdit") {
				Caption = "Show in Document", ItemType = SingleChoiceActionItemType.ItemIsOperation, SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects
			};
			ShowInDocumentAction.Execute += (s, e) => ShowMergedDocument(MergeDocument((IRichTextMailMergeData)e.SelectedChoiceActionItem.Data, e.SelectedObjects));
		}
		public SingleChoiceAction ShowInDocumentAction { get; private set; }
		public static InplaceDocumentCacheStorageBase DocumentCache { get { return cache; } }
		public static void ClearInplaceDocumentCache() { cache.Clear(); }
		protected override void OnActivated() {
			base.OnActivated();
			ShowInDocumentAction.Items.Clear();
			Type dataType = GetMailMergeDataType();
			if(dataType != null && View.ObjectTypeInfo != null)
				foreach(IRichTextMailMergeData data in ObjectSpace.GetObjects(dataType))
					if(data.DataType != null && data.DataType.IsAssignableFrom(View.ObjectTypeInfo.Type)) ShowInDocumentAction.Items.Add(new ChoiceActionItem(data.Name ?? string.Empty, data));
			ShowInDocumentAction.Active["HasTemplates"] = ShowInDocumentAction.Items.Count > 0;
		}
		protected virtual Type GetMailMergeDataType() {
			OfficeModule module = Application != null ? Application.Modules.FindModule<OfficeModule>() : null;
			return module != null ? module.RichTextMailMergeDataType : null;
		}
		protected abstract void ShowMergedDocument(MemoryStream stream);
		// The merged document as OpenXML bytes in a stream of exactly their length.
		public MemoryStream MergeDocument(IRichTextMailMergeData template, IList objects) {
			string key;
			using(var sha = SHA256.Create())
				key = Convert.ToBase64String(sha.ComputeHash(template.Template ?? new byte[0])) + "|" + string.Join("|", objects.Cast<object>().Select(o => Convert.ToString(ObjectSpace.GetKeyValue(o))));
			byte[] merged = cache.GetDocument(key);
			if(merged == null) {
				using(var server = new RichEditControl()) {
					server.OpenXmlBytes = template.Template;
					var records = new ArrayList(objects);
					server.Options.MailMerge.DataSource = records;
					server.GetService<IUriStreamService>().RegisterProvider(new ImageStreamProviderBase(server.Options.MailMerge, records, Application.TypesInfo.FindTypeInfo(template.DataType)));
					using(var output = new MemoryStream()) {
						server.MailMerge(output, DocumentFormat.OpenXml);
						merged = output.ToArray();
					}
				}
				cache.SetDocument(key, merged);
			}
			var stream = new MemoryStream(merged.Length);
			stream.Write(merged, 0, merged.Length);
			stream.Position = 0;
			return stream;
		}
	}
}
