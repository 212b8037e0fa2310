// Stand-in for the framework's mail-merge template class: a name, the data type (picked from the business classes, kept by its full name) and the template document.
using System;
using System.ComponentModel;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl {
	[DefaultProperty("Name")]
	public class RichTextMailMergeData : BaseObject, IRichTextMailMergeData {
		string name;
		string targetTypeFullName;
		byte[] template;
		public RichTextMailMergeData(Session session) : base(session) { }
		public string Name { get { return name; } set { SetPropertyValue("Name", ref name, value); } }
		[Browsable(false)]
		public string TargetTypeFullName { get { return targetTypeFullName; } set { SetPropertyValue("TargetTypeFullName", ref targetTypeFullName, value); } }
		[NonPersistent, DisplayName("Data Type"), ImmediatePostData]
		public Type DataType {
			get { return string.IsNullOrEmpty(targetTypeFullName) ? null : ReflectionHelper.FindType(targetTypeFullName); }
			set { TargetTypeFullName = value != null ? value.FullName : null; }
		}
		[Size(SizeAttribute.Unlimited), EditorAlias("RichTextPropertyEditor")]
		public byte[] Template { get { return template; } set { SetPropertyValue("Template", ref template, value); } }
	}
}
