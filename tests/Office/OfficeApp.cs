using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Win;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using OfficeExample;

namespace Syderex.Tests.Office {
    // The office example's application (the office module in the framework's desktop host) and its forms, opened as the program opens them.
    static class OfficeApp {
        static OfficeApp() {
            WinApplication.Confirm = question => true;
            WinApplication.ShowErrorMessage = message => { };
        }
        public static OfficeExampleApplication Start() {
            var application = new OfficeExampleApplication(Path.Combine(Path.GetTempPath(), "office-test-" + Guid.NewGuid().ToString("N") + ".xml"));
            application.Setup();
            application.Logon();
            return application;
        }
        public static Guid Save(XafApplication application, Action<OfficeDocument> fill) {
            using (IObjectSpace objectSpace = application.CreateObjectSpace()) {
                var document = objectSpace.CreateObject<OfficeDocument>();
                fill(document);
                objectSpace.CommitChanges();
                return document.Oid;
            }
        }
        public static OfficeDocument Load(XafApplication application, Guid key) {
            return application.CreateObjectSpace().GetObjectByKey<OfficeDocument>(key);
        }
        // The detail form of the object (a new one for null), as the list view opens it; prepare sees the window before the view is set.
        public static DetailForm Open(WinApplication application, Type type, object key = null, Action<Window> prepare = null) {
            IObjectSpace objectSpace = application.CreateObjectSpace();
            object obj = key == null ? objectSpace.CreateObject(type) : objectSpace.GetObjectByKey(type, key);
            Window window = application.CreateWindow(TemplateContext.View, null, true, false);
            prepare?.Invoke(window);
            window.SetView(application.CreateDetailView(objectSpace, obj, true));
            var form = new DetailForm(application, window);
            form.Show();
            Application.DoEvents();
            return form;
        }
        // The main window, shown, with the list of the type in it.
        public static MainForm ShowList(WinApplication application, Type type) {
            MainForm main = application.CreateMainForm();
            main.Show();
            main.ShowNavigationItem(type.Name + "_ListView");
            Application.DoEvents();
            return main;
        }
        // Clicks Insert Merge Field on the editor's mail-merge bar; the menu offers the fields.
        public static ContextMenuStrip MergeFields(PropertyEditor editor) {
            ToolStripItem button = Bars(editor).Controls.OfType<ToolStrip>().Single(s => s.Name == "MailMergeBar").Items.Cast<ToolStripItem>().Single(i => i.Tag is DevExpress.XtraRichEdit.UI.InsertMergeFieldItem);
            button.PerformClick();
            return ((DevExpress.XtraRichEdit.UI.InsertMergeFieldItem)button.Tag).FieldsMenu;
        }
        public static T Editor<T>(DetailForm form, string property) where T : ViewItem { return (T)form.View.FindItem(property); }
        public static StandaloneBarDockControl Bars(PropertyEditor editor) {
            return ((Control)editor.Control).Controls.OfType<StandaloneBarDockControl>().Single();
        }
        // Focus as a click gives it (the control selects itself), then the window is idle.
        public static void Focus(Control control) {
            control.Select();
            Application.DoEvents();
            Application.RaiseIdle(EventArgs.Empty);
        }
    }
}
