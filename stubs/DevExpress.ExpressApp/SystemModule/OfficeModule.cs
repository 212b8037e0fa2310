// Stand-in for the framework's platform-neutral office module: its mail-merge data class, model settings, shared office interfaces, mail-merge controller base and cache.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;

namespace DevExpress.Persistent.Base {
	// A mail-merge template: a rich-text document (OpenXML bytes) whose fields are filled from objects of DataType.
	public interface IRichTextMailMergeData {
		string Name { get; set; }
		Type DataType { get; set; }
		byte[] Template { get; set; }
	}
}

namespace DevExpress.ExpressApp.Office {
	public enum DocumentStorageFormat { Rtf, Html }
	// Extends a member node: how a string member holds rich text.
	public interface IModelRichTextFormatSettings : IModelNode {
		DocumentStorageFormat DocumentStorageFormat { get; set; }
	}
	// Extends a property editor node: whether the spreadsheet editor shows its formula bar.
	public interface IModelSpreadsheetPropertyEditorSettings : IModelNode {
		[DefaultValue(true)]
		bool EnableFormulaBar { get; set; }
	}
	public interface IOfficeControlContainer { object Control { get; } }
	public interface IOfficePropertyEditor { object Control { get; } }
	public interface IRichTextPropertyEditor { }

	public sealed partial class OfficeModule {
		Type richTextMailMergeDataType = typeof(RichTextMailMergeData);
		// The class that keeps the mail-merge templates; null turns mail merge off.
		public Type RichTextMailMergeDataType {
			get { return richTextMailMergeDataType; }
			set {
				if(value != null) Guard.TypeArgumentIs(typeof(IRichTextMailMergeData), value, "value");
				richTextMailMergeDataType = value;
			}
		}
		public static OfficeModule FindOfficeModule(ModuleList modules) { return modules.FindModule<OfficeModule>(); }
		protected override IEnumerable<Type> GetDeclaredExportedTypes() {
			return richTextMailMergeDataType != null ? new[] { richTextMailMergeDataType } : Type.EmptyTypes;
		}
		// The templates are listed under "Reports" unless their class names a navigation group itself.
		public override void CustomizeTypesInfo(ITypesInfo typesInfo) {
			base.CustomizeTypesInfo(typesInfo);
			ITypeInfo typeInfo = richTextMailMergeDataType != null ? typesInfo.FindTypeInfo(richTextMailMergeDataType) : null;
			if(typeInfo != null && typeInfo.FindAttribute<NavigationItemAttribute>() == null) typeInfo.AddAttribute(new NavigationItemAttribute("Reports"));
		}
		public override void ExtendModelInterfaces(ModelInterfaceExtenders extenders) {
			base.ExtendModelInterfaces(extenders);
			extenders.Add<IModelMember, IModelRichTextFormatSettings>();
			extenders.Add<IModelPropertyEditor, IModelSpreadsheetPropertyEditorSettings>();
		}
		// The contextual toolbar captions (Localization/Captions), unless the model has them already.
		public override void Setup(XafApplication application) {
			base.Setup(application);
			IModelNode localization = application.Model.GetNode("Localization") ?? application.Model.AddNode<IModelLocalizationGroup>("Localization");
			IModelNode captions = localization.GetNode("Captions") ?? localization.AddNode<IModelLocalizationGroup>("Captions");
			foreach(var caption in new[] { new[] { "RichTextContextTabName", "RichText" }, new[] { "SpreadsheetContextTabName", "Spreadsheet" } })
				if(captions.GetNode(caption[0]) == null) captions.AddNode<IModelLocalizationItem>(caption[0]).Value = caption[1];
		}
	}

	// Shows a rich-text member only for string and byte[] members.
	public class RichTextPropertyEditorCalculator : IModelIsVisible {
		public virtual bool IsVisible(IModelNode node, string propertyName) {
			Type type = MemberType(node);
			return type == typeof(string) || type == typeof(byte[]);
		}
		internal static Type MemberType(IModelNode node) {
			IModelMemberViewItem item = node as IModelMemberViewItem;
			return item != null && item.ModelMember != null && item.ModelMember.MemberInfo != null ? item.ModelMember.MemberInfo.MemberType : null;
		}
	}
	public class SpreadsheetModelVisibilityCalculator : IModelIsVisible {
		public virtual bool IsVisible(IModelNode node, string propertyName) { return RichTextPropertyEditorCalculator.MemberType(node) == typeof(byte[]); }
	}

	// Merged documents kept by key until log-off.
	public class InplaceDocumentCacheStorageBase {
		readonly Dictionary<string, byte[]> documents = new Dictionary<string, byte[]>();
		public int Count { get { lock(documents) return documents.Count; } }
		public byte[] GetDocument(string key) { byte[] result; lock(documents) return documents.TryGetValue(key, out result) ? result : null; }
		public void SetDocument(string key, byte[] document) { lock(documents) documents[key] = document; }
		public void Clear() { lock(documents) documents.Clear(); }
	}

	// Detail views of mail-merge templates: the records of the template's data type become the mail-merge data source.
	public abstract class RichTextMailMergeControllerBase : ViewController<DetailView> {
		protected RichTextMailMergeControllerBase() { TargetObjectType = typeof(IRichTextMailMergeData); }
		protected IRichTextMailMergeData ViewCurrentObject { get { return View != null ? View.CurrentObject as IRichTextMailMergeData : null; } }
		protected override void OnActivated() {
			base.OnActivated();
			View.CurrentObjectChanged += View_CurrentObjectChanged;
			View.ObjectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
		}
		protected override void OnDeactivated() {
			View.CurrentObjectChanged -= View_CurrentObjectChanged;
			View.ObjectSpace.ObjectChanged -= ObjectSpace_ObjectChanged;
			base.OnDeactivated();
		}
		void View_CurrentObjectChanged(object sender, EventArgs e) { SetDataSource(); }
		void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e) {
			if(e.Object == View.CurrentObject && (e.PropertyName == "DataType" || e.PropertyName == "TargetTypeFullName")) SetDataSource();
		}
		protected abstract void SetDataSource();
		// The objects of the template's data type from the view's object space, in a list of that type; none when it has no data type.
		protected IList CreateDataSource() {
			IRichTextMailMergeData data = ViewCurrentObject;
			if(data == null || data.DataType == null) return new ArrayList();
			IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(data.DataType));
			foreach(object obj in View.ObjectSpace.GetObjects(data.DataType)) list.Add(obj);
			return list;
		}
		protected void DisposeOldDataSource(object dataSource) {
			IDisposable disposable = dataSource as IDisposable;
			if(disposable != null) disposable.Dispose();
		}
	}
}
