/*
 * Checks each job of the office module through the program's own application or the office
 * example's. Most tests start a fresh application with OfficeApp, save OfficeDocument records, and
 * open detail forms or the main window. Some set static hooks before starting, such as
 * WinApplication.AskConfirmationHandler and the OfficeFileDialogs choosers, so questions and file
 * dialogs are answered without a user. The tests then drive the editors' controls, actions, bars
 * or ribbon directly. Most results are read back through OfficeApp.Load, which uses a new object
 * space, so they reflect what was committed and not the form's copy.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Office;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.Office;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Commands;
using OfficeExample;
using Syderex.Module.BusinessObjects;
using Syderex.Tests.Syderex;
using Syderex.Win;
using Xunit;
using ListView = DevExpress.ExpressApp.ListView;
using View = DevExpress.ExpressApp.View;

namespace Syderex.Tests.Office {
    // One test a job of the office module (folder 002), in the program or, where no class of the program reaches, in the office example.
    public class OfficeJobTests {
        [Fact]
        public void ModuleJoinsTheProgram() {
            // The real program's application is built, and its connection string points the
            // in-memory XPO provider at a new test data file.
            SyderexWindowsFormsApplication application = Program.CreateApplication();
            application.ConnectionString = "XpoProvider=InMemoryDataStore;Data Source=" + TestApp.NewDataFile();
            // Model nodes with the ids RichEdit_Open and SaveAs are added before Setup, so the
            // test can see Setup rename them to Office_Open and Office_SaveAs.
            var model = (ModelNode)application.Model;
            IModelAction oldAction = model.AddNode<IModelAction>("RichEdit_Open");
            IModelActionLink oldLink = model.AddNode<IModelActionLink>("Link");
            oldLink.ActionId = "SaveAs";
            using (application) {
                application.Setup();
                // The rich-text editor is registered for both string and byte[] properties, and
                // the spreadsheet editor for byte[].
                Assert.Equal(typeof(RichTextPropertyEditor), application.EditorDescriptors.FindPropertyEditorType("RichTextPropertyEditor", typeof(string)));
                Assert.Equal(typeof(RichTextPropertyEditor), application.EditorDescriptors.FindPropertyEditorType("RichTextPropertyEditor", typeof(byte[])));
                Assert.Equal(typeof(SpreadsheetPropertyEditor), application.EditorDescriptors.FindPropertyEditorType("SpreadsheetPropertyEditor", typeof(byte[])));
                // Without an editor alias, no type is found for a string property.
                Assert.Null(application.EditorDescriptors.FindPropertyEditorType(null, typeof(string)));
                // Exactly 16 controller types come from the office Windows Forms assembly.
                Assert.Equal(16, application.ControllerTypes.Count(t => t.Assembly == typeof(OfficeWindowsFormsModule).Assembly));
                Assert.Equal("Office_Open", oldAction.Id);
                Assert.Equal("Office_SaveAs", oldLink.ActionId);
                IModelOptions options = application.Model.Options;
                // The Options node gains the bar-layout interfaces of both editors as well as the
                // Windows options interface.
                Assert.True(options is IModelBarManagerLayout && options is ISpreadsheetModelBarManagerLayout && options is IModelOptionsWin);
                // The mail-merge data type appears in navigation under the Reports group.
                Assert.Contains(application.GetNavigationItems(), i => i.Group == "Reports" && i.ObjectType == typeof(RichTextMailMergeData));
            }
        }

        [Fact]
        public void RichTextEditorsKeepRtfHtmlAndOpenXml() {
            using (var application = OfficeApp.Start()) {
                // Letter starts as RTF with a bold word, Page as HTML with an &amp; entity, and
                // Report is left unset.
                Guid key = OfficeApp.Save(application, d => { d.Letter = @"{\rtf1\ansi Dear {\b Sir}\par}"; d.Page = "<html><body><p>Old &amp; page</p></body></html>"; });
                using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument), key)) {
                    RichEditControl letter = OfficeApp.Editor<RichTextPropertyEditor>(form, "Letter").RichEditControl;
                    RichEditControl page = OfficeApp.Editor<RichTextPropertyEditor>(form, "Page").RichEditControl;
                    RichEditControl report = OfficeApp.Editor<RichTextPropertyEditor>(form, "Report").RichEditControl;
                    // Each editor decodes its own format: RTF becomes Dear Sir, the HTML entity
                    // becomes Old & page, and an unset Report gives empty text.
                    Assert.Equal("Dear Sir", letter.Text.Trim());
                    Assert.Equal("Old & page", page.Text);
                    Assert.Equal("", report.Text);
                    // Loading the stored value does not count as a change.
                    Assert.False(letter.Modified);
                    letter.AppendText(" and Madam");
                    page.Text = "New page";
                    report.Text = "First\nSecond";
                    Assert.True(form.Save(), form.LastError);
                }
                OfficeDocument saved = OfficeApp.Load(application, key);
                // Letter is written back as RTF, Page as HTML with inline font styles, and Report
                // as OpenXml bytes, which a fresh RichEditControl reads back with the line break
                // kept.
                Assert.StartsWith(@"{\rtf", saved.Letter);
                Assert.Contains("Madam", saved.Letter);
                Assert.Contains("<p style=\"font-family:", saved.Page);
                Assert.Contains("New page", saved.Page);
                Assert.Equal("First\nSecond", new RichEditControl { OpenXmlBytes = saved.Report }.Text);
            }
        }

        [Fact]
        public void SpreadsheetEditorStartsEmptyAndSavesXlsx() {
            using (var application = OfficeApp.Start()) {
                // A document with only a name has no sheet data, so the editor starts with one
                // worksheet that has no used cells.
                Guid key = OfficeApp.Save(application, d => d.Name = "Sheet");
                using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument), key)) {
                    SpreadsheetControl sheet = OfficeApp.Editor<SpreadsheetPropertyEditor>(form, "Sheet").SpreadsheetControl;
                    Assert.Empty(sheet.Document.Worksheets.Single().UsedReferences);
                    sheet[0, 0].Value = "42";
                    sheet[1, 1].Value = "total";
                    Assert.True(sheet.Modified);
                    Assert.True(form.Save(), form.LastError);
                }
                // A standalone control loads the stored bytes as XLSX, which checks the saved
                // format apart from the editor.
                var loaded = new SpreadsheetControl();
                loaded.LoadDocument(OfficeApp.Load(application, key).Sheet, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                // A1 was set to the string 42 but reads back as the number 42.0, so the value was
                // taken as typed input.
                Assert.Equal(42.0, loaded.Document.Worksheets[0].Cells["A1"].Value);
                Assert.Equal("total", loaded.Document.Worksheets[0].Cells["B2"].Value);
                // Reopening the document shows that the editor loads the saved sheet again.
                using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument), key))
                    Assert.Equal("total", OfficeApp.Editor<SpreadsheetPropertyEditor>(form, "Sheet").SpreadsheetControl[1, 1].Value);
            }
        }

        [Fact]
        public void RichTextBarsRunCommandsAndKeepTheirLayoutInTheModel() {
            using (var application = OfficeApp.Start())
            using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument))) {
                var letter = OfficeApp.Editor<RichTextPropertyEditor>(form, "Letter");
                // The editor's own bar dock holds one ToolStrip per shown bar, in bar order.
                StandaloneBarDockControl dock = OfficeApp.Bars(letter);
                string[] shown = dock.Controls.OfType<ToolStrip>().Select(s => s.Name).ToArray();
                // CommonBar comes first, FontBar is shown, and the mail-merge bar is hidden for
                // this property.
                Assert.Equal("CommonBar", shown[0]);
                Assert.Contains("FontBar", shown);
                Assert.DoesNotContain("MailMergeBar", shown);
                // The first strip holds only Undo and Redo.
                Assert.Equal(new[] { "Undo", "Redo" }, dock.Controls.OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().Select(i => i.Text));
                letter.RichEditControl.Text = "word";
                letter.RichEditControl.SelectAll();
                // Toggle Font Bold on the FontBar strip acts on this editor's selection.
                dock.Controls.OfType<ToolStrip>().Single(s => s.Name == "FontBar").Items.Cast<ToolStripItem>().Single(i => i.Text == "Toggle Font Bold").PerformClick();
                Assert.True(letter.RichEditControl.SelectionFont.Bold);

                // Hiding FontBar during customization and then closing customization stores the
                // bar layout in the model options.
                BarManager manager = dock.Manager;
                manager.Customize();
                manager.Bars.Single(b => b.BarName == "FontBar").Visible = false;
                manager.HideCustomization();
                Assert.False(string.IsNullOrEmpty(((IModelBarManagerLayout)application.Model.Options).BarManagerLayout));
                // A new form's Page editor reads the same layout from the model, so FontBar stays
                // hidden in other rich-text editors too.
                using (DetailForm next = OfficeApp.Open(application, typeof(OfficeDocument)))
                    Assert.DoesNotContain("FontBar", OfficeApp.Bars(OfficeApp.Editor<RichTextPropertyEditor>(next, "Page")).Controls.OfType<ToolStrip>().Select(s => s.Name));
            }
        }

        [Fact]
        public void RibbonStyleOpensDocumentsWhoseRibbonCategoriesFollowTheFocus() {
            using (var application = OfficeApp.Start()) {
                ((IModelOptionsWin)application.Model.Options).FormStyle = RibbonFormStyle.Ribbon;
                // Opening from the list in ribbon style makes the detail form a document inside
                // the main window.
                using (MainForm main = OfficeApp.ShowList(application, typeof(OfficeDocument)))
                using (DetailForm form = main.ListControl.NewObject()) {
                    Application.DoEvents();
                    DetailView view = form.View;
                    Assert.Same(main, form.MdiParent);
                    // The form's ribbon is merged into the main ribbon, and the form is the active
                    // document.
                    Assert.Same(form.Ribbon, main.Ribbon.MergedRibbon);
                    Assert.Same(form, main.DocumentManager.View.ActiveDocument.Control);
                    // The Spreadsheet category is merged but stays hidden until a spreadsheet has
                    // focus.
                    RibbonPageCategory category = main.Ribbon.MergedCategories.GetCategoryByText("Spreadsheet");
                    Assert.False(category.Visible);
                    RibbonPage first = category.Pages[0];
                    Assert.Equal("Spreadsheet", first.Text);
                    // The first group of the first page holds the undo and redo commands.
                    Assert.Equal(new[] { "FileUndo", "FileRedo" }, first.Groups[0].ItemLinks.Select(l => ((DevExpress.XtraSpreadsheet.UI.SpreadsheetCommandBarButtonItem)l.Item).CommandName));
                    // The spreadsheet's File page is hidden.
                    Assert.False(category.Pages.OfType<DevExpress.XtraSpreadsheet.UI.FileRibbonPage>().Single().Visible);
                    Assert.NotNull(main.Ribbon.MergedCategories.GetCategoryByText("RichText"));

                    // Focusing the sheet shows the category and selects its first page, and
                    // focusing the Name editor hides it again.
                    OfficeApp.Focus(((SpreadsheetPropertyEditor)view.FindItem("Sheet")).SpreadsheetControl);
                    Assert.True(category.Visible);
                    Assert.Same(first, main.Ribbon.SelectedPage);
                    OfficeApp.Focus(form.GetEditorControl("Name"));
                    Assert.False(category.Visible);
                }
            }
        }

        [Fact]
        public void NestedFramesShareTheRibbonOfTheWindow() {
            using (var application = OfficeApp.Start()) {
                ((IModelOptionsWin)application.Model.Options).FormStyle = RibbonFormStyle.Ribbon;
                // A master-detail list view gets a nested edit frame built by hand with the
                // application's controllers.
                IObjectSpace objectSpace = application.CreateObjectSpace();
                OfficeDocument document = objectSpace.CreateObject<OfficeDocument>();
                ListView list = application.CreateListView(objectSpace, typeof(OfficeDocument), true);
                list.Model.MasterDetailMode = MasterDetailMode.ListViewAndDetailView;
                var editFrame = new NestedFrame(application, TemplateContext.NestedFrame, null, application.CreateControllers());
                list.EditFrame = editFrame;
                MainForm form = application.CreateMainForm();
                form.ShowView(list);
                // The frame is given a plain Panel as its template before the detail view is set.
                editFrame.Template = new Panel();
                DetailView detail = application.CreateDetailView(objectSpace, document, false);
                editFrame.SetView(detail);
                // Controls are created for each editor that has a model and then for the view, so
                // the office editors exist when the main ribbon is checked.
                foreach (PropertyEditor editor in detail.Items.Where(e => e.Model != null)) editor.CreateControl();
                detail.CreateControls();
                // The RichText category reaches the main form's ribbon from a detail view inside
                // the nested frame.
                Assert.NotNull(form.Ribbon.MergedCategories.GetCategoryByText("RichText"));

                // The second case nests a frame inside a detail view through a
                // DetailPropertyEditor for Name, built from a new model node.
                DetailView master = application.CreateDetailView(objectSpace, document, true);
                var nested = new NestedFrame(application, TemplateContext.NestedFrame, null, application.CreateControllers());
                var model = (IModelPropertyEditor)ModelNode.CreateNode(typeof(IModelPropertyEditor));
                model.PropertyName = "Name";
                master.AddItem(new DetailPropertyEditor(typeof(OfficeDocument), model) { Frame = nested });
                Window masterWindow = application.CreateWindow(TemplateContext.View, null, true, false);
                masterWindow.SetView(master);
                // For both rich text and spreadsheet, the nested frame's menu manager shares its
                // ribbon objects container with the window's.
                Assert.Same(masterWindow.GetController<MenuManagerController>().RibbonObjectsContainer, nested.GetController<MenuManagerController>().RibbonObjectsContainer);
                Assert.Same(masterWindow.GetController<SpreadsheetMenuManagerController>().RibbonObjectsContainer, nested.GetController<SpreadsheetMenuManagerController>().RibbonObjectsContainer);
                // The main form is outside a using block and is disposed here.
                form.Dispose();
            }
        }

        [Fact]
        public void OpenAndSaveAsGoThroughTheFocusedEditor() {
            // A temp RTF file is the input, and the same path with a .docx extension is the
            // output.
            string input = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rtf");
            string output = Path.ChangeExtension(input, ".docx");
            File.WriteAllText(input, @"{\rtf1\ansi From a file\par}");
            // The static chooser hooks return these paths, so Open and Save As run without showing
            // a dialog.
            OfficeFileDialogs.ChooseFileToOpen = filter => input;
            OfficeFileDialogs.ChooseFileToSave = filter => output;
            using (var application = OfficeApp.Start())
            using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument))) {
                var letter = OfficeApp.Editor<RichTextPropertyEditor>(form, "Letter");
                OfficeActionsController actions = form.Window.GetController<OfficeActionsController>();
                // Both actions are active on the form but stay disabled until an office editor has
                // focus; Save As is checked through its button on the actions panel.
                Assert.True(actions.OpenAction.Active && actions.SaveAsAction.Active);
                Assert.False(actions.OpenAction.Enabled || form.ActionsPanel.Controls["Office_SaveAs"].Enabled);
                OfficeApp.Focus(letter.RichEditControl);
                Assert.True(actions.OpenAction.Enabled && actions.SaveAsAction.Enabled);
                // The enabled Save As button cannot take focus, so pressing it does not take focus
                // away from the editor it acts on.
                Assert.True(form.ActionsPanel.Controls["Office_SaveAs"].Enabled && !form.ActionsPanel.Controls["Office_SaveAs"].CanSelect);
                // Open loads the file into the focused Letter editor, and its content reaches the
                // object's Letter.
                actions.OpenAction.DoExecute();
                Assert.Contains("From a file", ((OfficeDocument)form.View.CurrentObject).Letter);
                // Save As writes the focused editor's content to the .docx path as OpenXml, which
                // a fresh control reads back.
                actions.SaveAsAction.DoExecute();
                Assert.Equal("From a file", new RichEditControl { OpenXmlBytes = File.ReadAllBytes(output) }.Text.Trim());
            }
        }

        [Fact]
        public void EmbeddedEditorsIgnoreSaveAndDisableChangesWhenReadOnly() {
            // The save chooser throws, so any attempt to show a save dialog fails the test.
            OfficeFileDialogs.ChooseFileToSave = filter => { throw new InvalidOperationException("no dialog expected"); };
            using (var application = OfficeApp.Start())
            using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument))) {
                RichEditControl letter = OfficeApp.Editor<RichTextPropertyEditor>(form, "Letter").RichEditControl;
                SpreadsheetControl sheet = OfficeApp.Editor<SpreadsheetPropertyEditor>(form, "Sheet").SpreadsheetControl;
                // An embedded editor's FileSave is an empty save command, and executing it shows
                // no dialog.
                RichEditCommand save = letter.CreateCommand(RichEditCommandId.FileSave);
                Assert.IsType<EmptySaveDocumentCommand>(save);
                save.Execute();
                Assert.IsType<SpreadsheetEmptySaveDocumentCommand>(sheet.CreateCommand(SpreadsheetCommandId.FileSave));
                // While the view is editable, the encryption and gridline commands can run.
                Assert.True(letter.CreateCommand(RichEditCommandId.EncryptDocument).CanExecute());
                Assert.True(sheet.CreateCommand(SpreadsheetCommandId.ViewShowGridlines).CanExecute());
                // Setting AllowEdit to false under a key makes the view read-only, which sets
                // ReadOnly on both controls.
                form.View.AllowEdit["Test"] = false;
                Assert.True(letter.ReadOnly && sheet.ReadOnly);
                // In read-only mode, encryption becomes a custom command that cannot run. Each
                // listed spreadsheet command is also disabled, and its id serves as the assertion
                // message.
                Assert.IsType<CustomEncryptRichDocumentCommand>(letter.CreateCommand(RichEditCommandId.EncryptDocument));
                Assert.False(letter.CreateCommand(RichEditCommandId.EncryptDocument).CanExecute());
                foreach (SpreadsheetCommandId id in new[] { SpreadsheetCommandId.FileNew, SpreadsheetCommandId.FileOpen, SpreadsheetCommandId.ViewShowGridlines, SpreadsheetCommandId.ViewZoomIn, SpreadsheetCommandId.PageSetupPrintHeadings })
                    Assert.False(sheet.CreateCommand(id).CanExecute(), id.ToString());
            }
        }

        [Fact]
        public void PopupEditingIsTakenBackWhenTheUserSaysYes() {
            // Answering Yes to the confirmation is what takes the popup's edits back into the
            // editor.
            WinApplication.AskConfirmationHandler = type => ConfirmationResult.Yes;
            using (var application = OfficeApp.Start()) {
                string seen = null;
                // The hook is attached to the window's controller before the view is set. When the
                // popup form shows, it records the popup's text, replaces it and closes, acting as
                // the user's edit.
                DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument), prepare: window =>
                    window.GetController<RichTextServiceController>().CustomCreateRichTextRibbonForm += (s, e) => e.RichTextRibbonForm.Shown += (f, a) => {
                        var popup = (RichTextRibbonForm)f;
                        seen = popup.RichEditControl.Text;
                        popup.RichEditControl.Text = "Edited in the popup";
                        popup.Close();
                    });
                using (form) {
                    RichEditControl letter = OfficeApp.Editor<RichTextPropertyEditor>(form, "Letter").RichEditControl;
                    letter.Text = "Before";
                    // Modified is cleared, so the later true can only come from the popup's text.
                    letter.Modified = false;
                    // The Show In Popup item of the editor's context menu opens the popup form.
                    letter.ShowPopupMenu(Point.Empty).Items.Single(i => i.Caption == "Show In Popup").PerformClick();
                    Application.DoEvents();
                    // The popup received the editor's text, and after Yes the editor holds the
                    // popup's text and is marked modified.
                    Assert.Equal("Before", seen);
                    Assert.Equal("Edited in the popup", letter.Text);
                    Assert.True(letter.Modified);
                    Assert.True(form.Save(), form.LastError);
                    Assert.Contains("Edited in the popup", ((OfficeDocument)form.View.CurrentObject).Letter);
                }
            }
        }

        [Fact]
        public void MailMergeTemplateGetsTheRecordsOfItsDataTypeAndMergeFields() {
            // TestApp.Start logs on to the program as Admin, and a customer named Ann is saved
            // before the form opens.
            using (SyderexWindowsFormsApplication application = TestApp.Start(null, "Admin")) {
                using (IObjectSpace objectSpace = application.CreateObjectSpace()) {
                    objectSpace.CreateObject<Customer>().Name = "Ann";
                    objectSpace.CommitChanges();
                }
                using (MainForm main = OfficeApp.ShowList(application, typeof(RichTextMailMergeData)))
                using (DetailForm form = main.ListControl.NewObject()) {
                    var editor = OfficeApp.Editor<RichTextPropertyEditor>(form, "Template");
                    RichEditControl template = editor.RichEditControl;
                    // With no data type chosen, the template's merge source is empty and the merge
                    // field menu offers no fields.
                    Assert.Empty((IList)template.Options.MailMerge.DataSource);
                    Assert.Empty(OfficeApp.MergeFields(editor).Items);
                    var dataType = (ComboBox)form.GetEditorControl("DataType");
                    // The DataType combo offers the program's business types, among them Customer
                    // and Ticket.
                    Assert.Contains(typeof(Customer), dataType.Items.Cast<object>());
                    Assert.Contains(typeof(Ticket), dataType.Items.Cast<object>());
                    form.SetEditorValue("Name", "Letter");
                    // Choosing Customer loads its records as the merge source without marking the
                    // template as changed.
                    form.SetEditorValue("DataType", typeof(Customer));
                    Assert.Equal("Ann", ((IList)template.Options.MailMerge.DataSource).Cast<Customer>().Single().Name);
                    Assert.False(template.Modified);
                    template.Text = "Dear ";
                    template.Select(template.TextLength, 0);
                    // Clicking Name in the merge field menu inserts a MERGEFIELD at the caret,
                    // after the typed text.
                    OfficeApp.MergeFields(editor).Items.Cast<ToolStripItem>().Single(i => i.Text == "Name").PerformClick();
                    Assert.Equal("Dear {MERGEFIELD Name}", template.Text);
                    Assert.True(form.Save(), form.LastError);
                    Assert.Equal(typeof(Customer), ((RichTextMailMergeData)form.View.CurrentObject).DataType);
                }
            }
        }

        [Fact]
        public void MergedDocumentIsPreviewedAndItsCacheDroppedOnLogOff() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(null, "Admin")) {
                using (IObjectSpace objectSpace = application.CreateObjectSpace()) {
                    objectSpace.CreateObject<Customer>().Name = "Ann";
                    objectSpace.CreateObject<Customer>().Name = "Bob";
                    var template = objectSpace.CreateObject<RichTextMailMergeData>();
                    template.Name = "Letter";
                    template.DataType = typeof(Customer);
                    // The template is stored as the OpenXml bytes of a control whose text holds a
                    // merge field for Name.
                    template.Template = new RichEditControl { Text = "Dear {MERGEFIELD Name}" }.OpenXmlBytes;
                    objectSpace.CommitChanges();
                }
                // The static document cache is cleared, so the count below only counts this merge.
                RichTextShowInDocumentControllerBase.ClearInplaceDocumentCache();
                using (MainForm main = application.CreateMainForm()) {
                    main.Show();
                    ListView customers = main.ShowNavigationItem("Customer");
                    string merged = null;
                    // The merged popup's text is captured, and the popup is closed as soon as it
                    // shows.
                    main.Window.GetController<RichTextServiceController>().CustomCreateRichTextRibbonForm += (s, e) => e.RichTextRibbonForm.Shown += (f, a) => {
                        merged = ((RichTextRibbonForm)f).RichEditControl.Text;
                        ((Form)f).Close();
                    };
                    // Ann and Bob are selected in name order, and their letters appear in that
                    // order.
                    customers.SetSelection(customers.Items.Cast<Customer>().Where(c => c.Name == "Ann" || c.Name == "Bob").OrderBy(c => c.Name));
                    var action = main.Window.GetController<ShowInDocumentController>().ShowInDocumentAction;
                    action.DoExecute(action.Items.Single(i => i.Caption == "Letter"));
                    // One letter per record, separated by a page break that reads as \f on its own
                    // line.
                    Assert.Equal("Dear Ann\n\f\nDear Bob", merged);
                    // The merge leaves one cached document, and LogOff empties the cache.
                    Assert.Equal(1, RichTextShowInDocumentControllerBase.DocumentCache.Count);
                    application.LogOff();
                    Assert.Equal(0, RichTextShowInDocumentControllerBase.DocumentCache.Count);
                }
            }
        }

        [Fact]
        public void GridCellsEditRichTextThroughTheEditorsRepositoryItem() {
            using (var application = OfficeApp.Start()) {
                OfficeApp.Save(application, d => d.Letter = @"{\rtf1\ansi In a cell\par}");
                using (MainForm main = OfficeApp.ShowList(application, typeof(OfficeDocument))) {
                    RichEditControl customized = null;
                    // The customize event is watched to catch the control that the cell editor
                    // creates.
                    main.Window.GetController<RichTextServiceController>().CustomizeRichEditControl += (s, e) => customized = e.RichEditControl;
                    var editor = Assert.IsType<GridListEditor>(((ListView)main.CurrentView).Editor);
                    // Rich-text columns use a RepositoryItemRichTextEdit in their property's
                    // format, RTF for Letter and OpenXml for Report, while Name has no column
                    // editor.
                    var cell = (RepositoryItemRichTextEdit)editor.GridView.Columns.Single(c => c.FieldName == "Letter").ColumnEdit;
                    Assert.Equal(DocumentFormat.Rtf, cell.DocumentFormat);
                    Assert.Equal(DocumentFormat.OpenXml, ((RepositoryItemRichTextEdit)editor.GridView.Columns.Single(c => c.FieldName == "Report").ColumnEdit).DocumentFormat);
                    Assert.Null(editor.GridView.Columns.Single(c => c.FieldName == "Name").ColumnEdit);
                    DataGridView grid = main.ListControl.Grid;
                    // The cell displays the RTF as plain text.
                    Assert.Equal("In a cell", grid.Rows[0].Cells["Letter"].Value);
                    grid.CurrentCell = grid.Rows[0].Cells["Letter"];
                    // The active editor is a child of the grid, and its first control is the one
                    // passed to CustomizeRichEditControl.
                    Assert.Same(grid, editor.GridView.ActiveEditor.Parent);
                    Assert.Same(editor.GridView.ActiveEditor.Controls[0], customized);
                    Assert.Equal("In a cell", customized.Text.Trim());
                }
            }
        }

        [Fact]
        public void CustomizationEventsReachTheEditorsControlsAndToolbars() {
            using (var application = OfficeApp.Start()) {
                var richControls = new System.Collections.Generic.List<RichEditControl>();
                SpreadsheetControl spreadsheet = null;
                // All handlers are attached in prepare, before the view is set, so they are in
                // place when the editors create their controls.
                DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument), prepare: window => {
                    // Text set during customization must not leave the controls marked modified.
                    window.GetController<RichTextServiceController>().CustomizeRichEditControl += (s, e) => { e.RichEditControl.Text = "customized"; richControls.Add(e.RichEditControl); };
                    window.GetController<SpreadsheetServiceController>().CustomizeSpreadsheetControl += (s, e) => spreadsheet = e.SpreadsheetControl;
                    window.GetController<MenuManagerController>().CustomizeRichEditToolbarType += (s, e) => e.RichEditToolbarType = RichEditToolbarType.Home;
                    window.GetController<SpreadsheetMenuManagerController>().CustomizeSpreadsheetToolbarType += (s, e) => e.SpreadsheetToolbarType = SpreadsheetToolbarType.Home;
                });
                using (form) {
                    // The rich-text event fires for exactly the three rich-text editors, in the
                    // order Letter, Page, Report.
                    Assert.Equal(new[] { "Letter", "Page", "Report" }.Select(p => OfficeApp.Editor<RichTextPropertyEditor>(form, p).RichEditControl), richControls);
                    Assert.All(richControls, c => Assert.False(c.Modified));
                    Assert.Same(OfficeApp.Editor<SpreadsheetPropertyEditor>(form, "Sheet").SpreadsheetControl, spreadsheet);
                    // The Home toolbar type puts ClipboardBar first for both kinds of editor.
                    Assert.Equal("ClipboardBar", OfficeApp.Bars(OfficeApp.Editor<RichTextPropertyEditor>(form, "Letter")).Controls.OfType<ToolStrip>().First().Name);
                    Assert.Equal("ClipboardBar", OfficeApp.Bars(OfficeApp.Editor<SpreadsheetPropertyEditor>(form, "Sheet")).Controls.OfType<ToolStrip>().First().Name);
                }
            }
        }

        [Fact]
        public void PrintActionGetsThePrintableControlOfTheEditor() {
            using (var application = OfficeApp.Start())
            using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument))) {
                PrintingController printing = form.Window.GetController<PrintingController>();
                object printed = null;
                // The Printing event exposes the object that is about to be printed.
                printing.Printing += (s, e) => printed = e.Printable;
                Assert.True(printing.PrintAction.Active);
                // With the sheet focused, Print receives the spreadsheet control itself.
                OfficeApp.Focus(OfficeApp.Editor<SpreadsheetPropertyEditor>(form, "Sheet").SpreadsheetControl);
                printing.PrintAction.DoExecute();
                Assert.Same(OfficeApp.Editor<SpreadsheetPropertyEditor>(form, "Sheet").SpreadsheetControl, printed);
            }
        }
    }
}
