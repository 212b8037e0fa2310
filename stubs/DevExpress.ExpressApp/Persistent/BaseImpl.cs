// Stand-in for the framework's persistent base classes (DevExpress.Persistent.BaseImpl): BaseObject with a Guid key and the library classes.
using System;
using System.ComponentModel;
using System.IO;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl {
	/// <summary>
	/// XPO persistent classes keyed by a Guid. BaseObject gives Oid a new Guid in AfterConstruction
	/// when that mode is set, and otherwise on the first save of a new object outside a nested unit
	/// of work. Neither step replaces a non-empty key. The static mode is shared by every
	/// BaseObject and starts as OnSaving, the enum's first value. The other classes are plain
	/// property holders, except that FileData keeps Size equal to the Content length (0 for null)
	/// and Analysis stores its type as a full name.
	/// </summary>
	public enum OidInitializationMode { OnSaving, AfterConstruction }

	// Key Oid: a new Guid right after construction (AfterConstruction mode) or on the first save of a new object (OnSaving mode).
	[NonPersistent]
	public class BaseObject : XPCustomObject {
		public static OidInitializationMode OidInitializationMode { get; set; }
		Guid oid = Guid.Empty;
		public BaseObject(Session session) : base(session) { }
		[Persistent("Oid"), Key(true), Browsable(false), MemberDesignTimeVisibility(false)]
		public Guid Oid {
			get { return oid; }
			set { SetPropertyValue("Oid", ref oid, value); }
		}
		public override void AfterConstruction() {
			base.AfterConstruction();
			if(OidInitializationMode == OidInitializationMode.AfterConstruction && oid == Guid.Empty) oid = XpoDefault.NewGuid();
		}
		protected override void OnSaving() {
			base.OnSaving();
			if(!(Session is NestedUnitOfWork) && Session.IsNewObject(this) && oid == Guid.Empty) oid = XpoDefault.NewGuid();
		}
	}

	public class ModelDifference : BaseObject {
		string userId;
		string contextId;
		int version;
		public ModelDifference(Session session) : base(session) { }
		public string UserId { get { return userId; } set { SetPropertyValue("UserId", ref userId, value); } }
		public string ContextId { get { return contextId; } set { SetPropertyValue("ContextId", ref contextId, value); } }
		public int Version { get { return version; } set { SetPropertyValue("Version", ref version, value); } }
		[Association("ModelDifference-Aspects"), Aggregated]
		public XPCollection<ModelDifferenceAspect> Aspects { get { return GetCollection<ModelDifferenceAspect>("Aspects"); } }
	}

	public class ModelDifferenceAspect : BaseObject {
		string name;
		string xml;
		ModelDifference owner;
		public ModelDifferenceAspect(Session session) : base(session) { }
		public string Name { get { return name; } set { SetPropertyValue("Name", ref name, value); } }
		[Size(SizeAttribute.Unlimited)]
		public string Xml { get { return xml; } set { SetPropertyValue("Xml", ref xml, value); } }
		[Association("ModelDifference-Aspects")]
		public ModelDifference Owner { get { return owner; } set { SetPropertyValue("Owner", ref owner, value); } }
	}

	public class FileData : BaseObject {
		string fileName = string.Empty;
		int size;
		byte[] content;
		public FileData(Session session) : base(session) { }
		public string FileName { get { return fileName; } set { SetPropertyValue("FileName", ref fileName, value); } }
		public int Size { get { return size; } set { SetPropertyValue("Size", ref size, value); } }
		[Size(SizeAttribute.Unlimited)]
		public byte[] Content {
			get { return content; }
			set { SetPropertyValue("Content", ref content, value); Size = value != null ? value.Length : 0; }
		}
		public void LoadFromStream(string fileName, Stream stream) {
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			FileName = fileName;
			Content = buffer.ToArray();
		}
		public void SaveToStream(Stream stream) {
			if(content != null) stream.Write(content, 0, content.Length);
		}
		public void Clear() { Content = null; FileName = string.Empty; }
		public override string ToString() { return FileName; }
	}

	[NonPersistent]
	public abstract class FileAttachmentBase : BaseObject {
		FileData file;
		protected FileAttachmentBase(Session session) : base(session) { }
		[Aggregated]
		public FileData File { get { return file; } set { SetPropertyValue("File", ref file, value); } }
	}

	public class Analysis : BaseObject {
		string name;
		string criteria;
		string objectTypeName;
		string dimensionPropertiesString;
		public Analysis(Session session) : base(session) { }
		public string Name { get { return name; } set { SetPropertyValue("Name", ref name, value); } }
		[Size(SizeAttribute.Unlimited)]
		public string Criteria { get { return criteria; } set { SetPropertyValue("Criteria", ref criteria, value); } }
		[Browsable(false)]
		public string ObjectTypeName { get { return objectTypeName; } set { SetPropertyValue("ObjectTypeName", ref objectTypeName, value); } }
		[Browsable(false), Size(SizeAttribute.Unlimited)]
		public string DimensionPropertiesString { get { return dimensionPropertiesString; } set { SetPropertyValue("DimensionPropertiesString", ref dimensionPropertiesString, value); } }
		[NonPersistent]
		public Type DataType {
			get { return string.IsNullOrEmpty(objectTypeName) ? null : DevExpress.ExpressApp.Utils.ReflectionHelper.FindType(objectTypeName); }
			set { ObjectTypeName = value != null ? value.FullName : null; }
		}
	}

	public class HCategory : BaseObject {
		string name;
		HCategory parent;
		public HCategory(Session session) : base(session) { }
		public string Name { get { return name; } set { SetPropertyValue("Name", ref name, value); } }
		[Association("HCategory-Children")]
		public HCategory Parent { get { return parent; } set { SetPropertyValue("Parent", ref parent, value); } }
		[Association("HCategory-Children"), Aggregated]
		public XPCollection<HCategory> Children { get { return GetCollection<HCategory>("Children"); } }
		public override string ToString() { return Name; }
	}

	// A stored report: its display name and its layout bytes.
	public class ReportDataV2 : BaseObject {
		string displayName;
		byte[] content;
		string dataTypeName;
		bool isInplaceReport;
		public ReportDataV2(Session session) : base(session) { }
		public string DisplayName { get { return displayName; } set { SetPropertyValue("DisplayName", ref displayName, value); } }
		[Size(SizeAttribute.Unlimited), Browsable(false)]
		public byte[] Content { get { return content; } set { SetPropertyValue("Content", ref content, value); } }
		public string DataTypeName { get { return dataTypeName; } set { SetPropertyValue("DataTypeName", ref dataTypeName, value); } }
		public bool IsInplaceReport { get { return isInplaceReport; } set { SetPropertyValue("IsInplaceReport", ref isInplaceReport, value); } }
		public override string ToString() { return DisplayName; }
	}
}
