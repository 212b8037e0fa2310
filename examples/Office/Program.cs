using System;
using System.IO;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.XtraBars.Ribbon;

namespace OfficeExample {
	// A document with the four kinds of office property: rich text kept as RTF, as HTML and as OpenXML, and a spreadsheet (XLSX).
	[DefaultClassOptions]
	public class OfficeDocument : BaseObject {
		string name, letter, page;
		byte[] report, sheet, photo;
		public OfficeDocument(Session session) : base(session) { }
		public string Name { get { return name; } set { SetPropertyValue("Name", ref name, value); } }
		[Size(SizeAttribute.Unlimited), EditorAlias("RichTextPropertyEditor")]
		public string Letter { get { return letter; } set { SetPropertyValue("Letter", ref letter, value); } }
		[Size(SizeAttribute.Unlimited), EditorAlias("RichTextPropertyEditor"), ModelDefault("DocumentStorageFormat", "Html")]
		public string Page { get { return page; } set { SetPropertyValue("Page", ref page, value); } }
		[EditorAlias("RichTextPropertyEditor")]
		public byte[] Report { get { return report; } set { SetPropertyValue("Report", ref report, value); } }
		[EditorAlias("SpreadsheetPropertyEditor")]
		public byte[] Sheet { get { return sheet; } set { SetPropertyValue("Sheet", ref sheet, value); } }
		// A picture for mail merge (INCLUDEPICTURE dbimg://Photo); not shown in the forms.
		[ImageEditor, VisibleInDetailView(false), VisibleInListView(false)]
		public byte[] Photo { get { return photo; } set { SetPropertyValue("Photo", ref photo, value); } }
	}

	public sealed class OfficeExampleModule : ModuleBase { }

	// The desktop application with the office editors; its data file is the first argument, else office-example.xml in the temp folder.
	public class OfficeExampleApplication : WinApplication {
		public OfficeExampleApplication(string dataFile) {
			ApplicationName = "Office Example";
			Modules.Add(new OfficeExampleModule());
			Modules.Add(new OfficeWindowsFormsModule());
			ConnectionString = "XpoProvider=InMemoryDataStore;Data Source=" + dataFile;
		}
	}

	static class Program {
		[STAThread]
		static void Main(string[] args) {
			System.Windows.Forms.Application.EnableVisualStyles();
			string[] files = args.Where(a => a != "--ribbon").ToArray();
			var application = new OfficeExampleApplication(files.Length > 0 ? files[0] : Path.Combine(Path.GetTempPath(), "office-example.xml"));
			application.Setup();
			// --ribbon: the model's form style is Ribbon (ribbon windows, shown as documents of the main window).
			if(args.Contains("--ribbon")) ((IModelOptionsWin)application.Model.Options).FormStyle = RibbonFormStyle.Ribbon;
			application.Start();
		}
	}
}
