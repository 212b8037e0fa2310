/*
 * Exercises the office property editors and their services inside an application started by
 * OfficeApp. It covers read-only rules, the model settings that choose toolbars and the formula
 * bar, mail-merge type export, resource descriptions, picture merge fields, popup spreadsheet
 * confirmation and command-factory arguments. Most tests start an application with
 * OfficeApp.Start, open a DetailForm for a type with OfficeApp.Open and reach each editor by
 * property name through OfficeApp.Editor. The using blocks dispose the form before the
 * application. One test sets the static WinApplication.AskConfirmationHandler, which is shared by
 * everything running in the process.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Office;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.Win;
using DevExpress.Office.Services;
using DevExpress.Persistent.BaseImpl;
using DevExpress.XtraBars;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.XtraRichEdit.Services;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Services;
using OfficeExample;
using Xunit;

namespace Syderex.Tests.Office {
    // The rules and error paths the office jobs rest on.
    public class OfficeRuleTests {
        /// <summary>
        /// Clearing CurrentObject makes the rich-edit control read-only, and restoring it makes the
        /// control editable again. A view that forbids editing disables Open but keeps Save As
        /// enabled. Text typed in that state is not stored: the save succeeds and Letter is still
        /// null.
        /// </summary>
        [Fact]
        public void EditorsAreReadOnlyWithoutAnObjectOrWhenTheViewForbidsEditing() {
            using (var application = OfficeApp.Start())
            using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument))) {
                var letter = OfficeApp.Editor<RichTextPropertyEditor>(form, "Letter");
                // Kept so the same object can be put back after the null case.
                object document = letter.CurrentObject;
                letter.CurrentObject = null;
                Assert.True(letter.RichEditControl.ReadOnly);
                letter.CurrentObject = document;
                Assert.False(letter.RichEditControl.ReadOnly);
                // A false entry under the key "Test" forbids editing in the view.
                form.View.AllowEdit["Test"] = false;
                // The editor is focused before the action states are read, so the Open and Save As
                // checks refer to this control.
                OfficeApp.Focus(letter.RichEditControl);
                OfficeActionsController actions = form.Window.GetController<OfficeActionsController>();
                Assert.False(actions.OpenAction.Enabled);
                Assert.True(actions.SaveAsAction.Enabled);
                letter.RichEditControl.Text = "typed while read-only";
                // LastError is passed as the assertion message, so a failed save shows its cause.
                Assert.True(form.Save(), form.LastError);
                Assert.Null(((OfficeDocument)form.View.CurrentObject).Letter);
            }
        }

        /// <summary>
        /// The Letter editor's menu manager and the Sheet editor's formula bar come from
        /// property-editor nodes of the detail view model, and the formula bar starts out enabled.
        /// </summary>
        [Fact]
        public void ModelSettingsChooseTheToolbarAndTheFormulaBar() {
            using (var application = OfficeApp.Start()) {
                ITypeInfo type = application.TypesInfo.FindTypeInfo(typeof(OfficeDocument));
                // Both nodes are looked up in OfficeDocument_DetailView and cast to the settings
                // interfaces the editors read.
                var letter = (IModelWinOfficeMenuManagerSettings)ModelNode.GetPropertyEditorNode((ModelNode)application.Model, "OfficeDocument_DetailView", type.FindMember("Letter"));
                var sheet = (IModelSpreadsheetPropertyEditorSettings)ModelNode.GetPropertyEditorNode((ModelNode)application.Model, "OfficeDocument_DetailView", type.FindMember("Sheet"));
                Assert.True(sheet.EnableFormulaBar);
                // Changed before the form is opened, so its editors are built with these values.
                letter.MenuManagerType = DefaultMenuManagerType.None;
                sheet.EnableFormulaBar = false;
                using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument))) {
                    // With no menu manager, Letter gets no StandaloneBarDockControl, while Page
                    // keeps its bars because the setting applies to each editor separately.
                    Assert.Empty(((Control)OfficeApp.Editor<RichTextPropertyEditor>(form, "Letter").Control).Controls.OfType<StandaloneBarDockControl>());
                    Assert.NotNull(OfficeApp.Bars(OfficeApp.Editor<RichTextPropertyEditor>(form, "Page")));
                    Assert.Empty(((Control)OfficeApp.Editor<SpreadsheetPropertyEditor>(form, "Sheet").Control).Controls.OfType<SpreadsheetFormulaBar>());
                }
                // Turning the formula bar back on gives exactly one SpreadsheetFormulaBar in a
                // newly opened form.
                sheet.EnableFormulaBar = true;
                using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument)))
                    Assert.Single(((Control)OfficeApp.Editor<SpreadsheetPropertyEditor>(form, "Sheet").Control).Controls.OfType<SpreadsheetFormulaBar>());
            }
        }

        /// <summary>
        /// The Win module exports its own mail-merge type only while the OfficeModule it finds has
        /// none. It rejects OfficeDocument, which is not a mail-merge data class, with
        /// ArgumentException.
        /// </summary>
        [Fact]
        public void WinModuleExportsItsOwnMailMergeTypeOnlyWhenTheOfficeModuleHasNone() {
            // A new temporary .xml path for each run keeps runs from sharing the file.
            var application = new OfficeExampleApplication(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml"));
            // Inserted first with no mail-merge type, and the Assert.Same below checks that the
            // Win module resolves this very instance.
            var office = new OfficeModule { RichTextMailMergeDataType = null };
            application.Modules.Insert(0, office);
            using (application) {
                application.Setup();
                OfficeWindowsFormsModule win = application.Modules.FindModule<OfficeWindowsFormsModule>();
                Assert.Same(office, win.OfficeModule);
                // With neither type set, nothing from outside the Win module's own assembly is
                // exported.
                Assert.Empty(win.GetExportedTypes().Where(t => t.Assembly != typeof(OfficeWindowsFormsModule).Assembly));
                win.RichTextMailMergeDataType = typeof(RichTextMailMergeData);
                Assert.Equal(new[] { typeof(RichTextMailMergeData) }, win.GetExportedTypes());
                // Once the office module has the type, the Win module exports nothing, even though
                // its own type is still set.
                office.RichTextMailMergeDataType = typeof(RichTextMailMergeData);
                Assert.Empty(win.GetExportedTypes());
                Assert.Throws<ArgumentException>(() => win.RichTextMailMergeDataType = typeof(OfficeDocument));
            }
        }

        /// <summary>
        /// Both descriptions are read from the descriptions resource, one through TypeDescriptor
        /// and one through the DescriptionAttribute of a model interface property.
        /// </summary>
        [Fact]
        public void LocalizedDescriptionsComeFromTheDescriptionsResource() {
            Assert.Equal("The class that stores the mail-merge templates.", TypeDescriptor.GetProperties(typeof(OfficeWindowsFormsModule))["RichTextMailMergeDataType"].Description);
            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(typeof(IModelRichTextColumn).GetProperty("CustomHeight"), typeof(DescriptionAttribute));
            Assert.Equal("The height of a rich-text cell.", attribute.Description);
        }

        [Fact]
        public void MergeFieldOfAnImageMemberIncludesThePictureOfTheRecord() {
            using (var application = OfficeApp.Start()) {
                // A single saved record; its 3-byte photo is what the resolved stream and the
                // merged picture are checked against.
                OfficeApp.Save(application, d => { d.Name = "With photo"; d.Photo = new byte[] { 1, 2, 3 }; });
                using (DetailForm form = OfficeApp.Open(application, typeof(RichTextMailMergeData))) {
                    // Points the template at OfficeDocument so the merge-field menu can list Photo
                    // and Name.
                    form.SetEditorValue("DataType", typeof(OfficeDocument));
                    var editor = OfficeApp.Editor<RichTextPropertyEditor>(form, "Template");
                    RichEditControl template = editor.RichEditControl;
                    // Photo is clicked first, then Name, which fixes the field order in the
                    // expected text.
                    foreach (string member in new[] { "Photo", "Name" })
                        OfficeApp.MergeFields(editor).Items.Cast<ToolStripItem>().Single(i => i.Text == member).PerformClick();
                    Assert.Equal("{INCLUDEPICTURE dbimg://Photo}{MERGEFIELD Name}", template.Text);
                    IUriStreamService pictures = template.GetService<IUriStreamService>();
                    Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)pictures.GetStream("dbimg://Photo")).ToArray());
                    // A stream comes back only for the dbimg scheme with a known member; an
                    // unknown member or another scheme gives null.
                    Assert.Null(pictures.GetStream("dbimg://Missing"));
                    Assert.Null(pictures.GetStream("http://Photo"));
                    var output = new MemoryStream();
                    template.MailMerge(output, DocumentFormat.OpenXml);
                    // Reopening the merged OpenXml bytes in a new control shows the picture
                    // placeholder followed by the name.
                    Assert.Equal("[picture: 3 bytes]With photo", new RichEditControl { OpenXmlBytes = output.ToArray() }.Text);
                }
            }
        }

        /// <summary>
        /// Closing the popup spreadsheet form after an edit asks for confirmation. Cancel keeps the
        /// form open. No closes it and drops the edit, leaving the detail view's sheet empty and
        /// unmodified.
        /// </summary>
        [Fact]
        public void PopupChangesStayWhenTheUserCancelsAndAreDroppedOnNo() {
            // The answers are handed out in order, and asked counts the calls; a third call would
            // run past the array.
            var answers = new[] { ConfirmationResult.Cancel, ConfirmationResult.No };
            int asked = 0;
            WinApplication.AskConfirmationHandler = type => answers[asked++];
            using (var application = OfficeApp.Start()) {
                bool stillOpen = false;
                // The Shown handler is attached through the ribbon-form creation event, so it is
                // attached to each popup form the controller creates.
                DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument), prepare: window =>
                    window.GetController<SpreadsheetServiceController>().CustomCreateSpreadsheetRibbonForm += (s, e) => e.SpreadsheetRibbonForm.Shown += (f, a) => {
                        var popup = (SpreadsheetRibbonForm)f;
                        popup.SpreadsheetControl[0, 0].Value = "7";
                        popup.Close();
                        // Read between the two Close calls: the first Close is answered with
                        // Cancel and the second with No.
                        stillOpen = popup.Visible;
                        popup.Close();
                    });
                using (form) {
                    SpreadsheetControl sheet = OfficeApp.Editor<SpreadsheetPropertyEditor>(form, "Sheet").SpreadsheetControl;
                    // The popup menu's only item opens the spreadsheet popup form.
                    sheet.ShowPopupMenu(Point.Empty).Items.Single().PerformClick();
                    // Lets the Shown handler and both confirmations run before the checks.
                    Application.DoEvents();
                    Assert.Equal(2, asked);
                    Assert.True(stillOpen);
                    Assert.Empty(sheet.Document.Worksheets[0].UsedReferences);
                    Assert.False(sheet.Modified);
                }
            }
        }

        /// <summary>
        /// Both factory wrappers reject a null control or a null wrapped factory with
        /// ArgumentNullException naming that parameter. CreateCommand then substitutes custom
        /// commands for save, load and the mail-merge field.
        /// </summary>
        [Fact]
        public void CommandFactoriesNeedTheirControlAndTheControlsOwnFactory() {
            var rich = new RichEditControl();
            var sheet = new SpreadsheetControl();
            Assert.Equal("control", Assert.Throws<ArgumentNullException>(() => new XafRichEditCommandFactoryService(null, rich.GetService<IRichEditCommandFactoryService>())).ParamName);
            Assert.Equal("service", Assert.Throws<ArgumentNullException>(() => new XafRichEditCommandFactoryService(rich, null)).ParamName);
            Assert.Equal("service", Assert.Throws<ArgumentNullException>(() => new XafSpreadsheetCommandFactoryService(sheet, null)).ParamName);
            // Built with a second control and false, this factory returns custom save and load
            // commands. It has no TargetTypeInfo, so InsertMailMergeField gives the standard
            // InsertMergeFieldCommand.
            var popup = new XafRichEditCommandFactoryService(rich, rich.GetService<IRichEditCommandFactoryService>(), new RichEditControl(), false);
            Assert.IsType<CustomSaveDocumentCommand>(popup.CreateCommand(RichEditCommandId.FileSave));
            Assert.IsType<CustomLoadDocumentCommand>(popup.CreateCommand(RichEditCommandId.FileOpen));
            // With TargetTypeInfo set to OfficeDocument, the same command id gives
            // MailMergeInsertFieldCommand.
            Assert.IsType<MailMergeInsertFieldCommand>(new XafRichEditCommandFactoryService(rich, rich.GetService<IRichEditCommandFactoryService>()) { TargetTypeInfo = XafTypesInfo.Instance.FindTypeInfo(typeof(OfficeDocument)) }.CreateCommand(RichEditCommandId.InsertMailMergeField));
            Assert.IsType<InsertMergeFieldCommand>(popup.CreateCommand(RichEditCommandId.InsertMailMergeField));
        }
    }
}
