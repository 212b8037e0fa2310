/*
 * Drives the office example the way a user would. Each test starts a fresh application through
 * OfficeApp, opens the main window or a detail form, and then moves focus, clicks toolstrip items
 * or fakes input. It then checks the ribbon's pages and items, the editors' formatting and the
 * list's cell editors. The ribbon tests share OpenInRibbonStyle, which sets the form style in the
 * model before ShowList creates the main window. They also share Strip and Texts, which read the
 * ribbon's named toolstrips, and Raise, which calls a control's protected input handlers by
 * reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraRichEdit;
using OfficeExample;
using Xunit;
using ListView = DevExpress.ExpressApp.ListView;

namespace Syderex.Tests.Office {
    // The office editors in the desktop host as a user works them: the main window's ribbon in ribbon style, and a list's cell editors.
    public class OfficeHostTests {
        // The program's main window in ribbon style with a new document open in it.
        static DetailForm OpenInRibbonStyle(OfficeExampleApplication application, out MainForm main) {
            ((IModelOptionsWin)application.Model.Options).FormStyle = RibbonFormStyle.Ribbon;
            // ShowList shows the main window and navigates to OfficeDocument_ListView, pumping
            // messages so the list control exists before NewObject is called on it.
            main = OfficeApp.ShowList(application, typeof(OfficeDocument));
            // The document is opened from the list rather than with OfficeApp.Open, so it opens
            // inside the main window and its ribbon merges into main.Ribbon, as
            // RibbonStyleOpensDocumentsWhoseRibbonCategoriesFollowTheFocus checks.
            DetailForm form = main.ListControl.NewObject();
            // Pumping messages lets the new form finish showing and merging before callers read
            // the ribbon.
            Application.DoEvents();
            return form;
        }
        /// <summary>
        /// The ribbon exposes its state as child ToolStrips named Pages and Items. A missing name
        /// gives null, and a child of another control type makes the cast throw.
        /// </summary>
        static ToolStrip Strip(RibbonControl ribbon, string name) { return (ToolStrip)ribbon.Controls[name]; }
        /// <summary>
        /// Captions come out in strip order, so a test can compare a whole strip with one array.
        /// </summary>
        static string[] Texts(ToolStrip strip) { return strip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray(); }
        /// <summary>
        /// The handler is picked by name and by the runtime type of e, so a KeyEventArgs selects
        /// OnKeyDown(KeyEventArgs). Invoking it on the control fakes a key or mouse event without a
        /// real window message.
        /// </summary>
        static void Raise(Control control, string method, EventArgs e) {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        [Fact]
        public void RibbonButtonsRunTheirCommandsOnTheFocusedEditor() {
            // Each Start uses a new Guid-named XML file in the temp folder, so tests do not see
            // each other's records.
            using (var application = OfficeApp.Start()) {
                MainForm main;
                // The main window only exists after OpenInRibbonStyle returns through its out
                // parameter, which is why it gets its own using after the form's.
                using (DetailForm form = OpenInRibbonStyle(application, out main))
                using (main) {
                    // Page and Letter are both rich-text editors. Running the same steps on each
                    // shows that the ribbon commands act on whichever one has focus.
                    foreach (string property in new[] { "Page", "Letter" }) {
                        RichEditControl editor = OfficeApp.Editor<RichTextPropertyEditor>(form, property).RichEditControl;
                        // Focus selects the control and raises Idle, which is when the ribbon
                        // takes up the focused editor.
                        OfficeApp.Focus(editor);
                        editor.Text = property + " text";
                        editor.SelectAll();
                        // A second Idle after the text and selection change lets the ribbon settle
                        // before its strips are read.
                        Application.RaiseIdle(EventArgs.Empty);
                        // Pages lists the visible category's caption with a colon, followed by
                        // that category's pages.
                        Assert.Equal(new[] { "RichText:", "Document Editing", "Insert" }, Texts(Strip(main.Ribbon, "Pages")));
                        Strip(main.Ribbon, "Items").Items.Cast<ToolStripItem>().Single(i => i.Text == "Toggle Font Bold").PerformClick();
                        // The property name is the assertion message, so a failure tells which
                        // editor lost the bold.
                        Assert.True(editor.SelectionFont.Bold, property);
                    }
                    // Selecting the Insert page swaps the Items strip to that page's commands:
                    // Insert Table appears and Toggle Font Bold is gone.
                    Strip(main.Ribbon, "Pages").Items.Cast<ToolStripItem>().Single(i => i.Text == "Insert").PerformClick();
                    Assert.Contains("Insert Table", Texts(Strip(main.Ribbon, "Items")));
                    Assert.DoesNotContain("Toggle Font Bold", Texts(Strip(main.Ribbon, "Items")));
                }
            }
        }

        [Fact]
        public void EveryRichEditorShowsItsCategoryWhenClicked() {
            using (var application = OfficeApp.Start()) {
                MainForm main;
                using (DetailForm form = OpenInRibbonStyle(application, out main))
                using (main) {
                    // Both categories are looked up once, and their Visible flags are read again
                    // after each focus change.
                    RibbonPageCategory richText = main.Ribbon.MergedCategories.GetCategoryByText("RichText");
                    RibbonPageCategory spreadsheet = main.Ribbon.MergedCategories.GetCategoryByText("Spreadsheet");
                    // Letter comes both before and after Sheet, so the RichText category must
                    // return once focus leaves the spreadsheet. Name is a plain text editor and
                    // shows no category.
                    foreach (string property in new[] { "Letter", "Sheet", "Letter", "Page", "Name", "Report" }) {
                        // Each property maps to the control a click would focus: the editor
                        // control for Name, the spreadsheet control for Sheet, and the rich-edit
                        // control for the rest.
                        OfficeApp.Focus(property == "Name" ? form.GetEditorControl(property) : property == "Sheet" ? OfficeApp.Editor<SpreadsheetPropertyEditor>(form, property).SpreadsheetControl
                            : (Control)OfficeApp.Editor<RichTextPropertyEditor>(form, property).RichEditControl);
                        // SingleOrDefault gives null when no category is visible and throws if
                        // both are, so exactly one or none may show at a time.
                        Assert.Equal(property == "Sheet" ? "Spreadsheet" : property == "Name" ? null : "RichText",
                            new[] { richText, spreadsheet }.Where(c => c.Visible).Select(c => c.Text).SingleOrDefault());
                    }
                }
            }
        }

        [Fact]
        public void ClosingTheLastDocumentTakesItsCategoriesOffTheMainRibbon() {
            using (var application = OfficeApp.Start()) {
                MainForm main;
                // The form stays outside a using block because SaveAndClose below closes it.
                DetailForm form = OpenInRibbonStyle(application, out main);
                using (main) {
                    OfficeApp.Focus(OfficeApp.Editor<SpreadsheetPropertyEditor>(form, "Sheet").SpreadsheetControl);
                    // With the sheet focused, Pages shows the Spreadsheet category caption
                    // followed by its three pages.
                    Assert.Equal(new[] { "Spreadsheet:", "Spreadsheet", "Insert", "View" }, Texts(Strip(main.Ribbon, "Pages")));
                    form.SetEditorValue("Name", "Closed");
                    Assert.True(form.SaveAndClose());
                    // Messages and Idle are processed so the closed form's ribbon is unmerged
                    // before the main ribbon is checked.
                    Application.DoEvents();
                    Application.RaiseIdle(EventArgs.Empty);
                    // With no document left, the main ribbon has no merged ribbon and both strips
                    // are empty.
                    Assert.Null(main.Ribbon.MergedRibbon);
                    Assert.Empty(Texts(Strip(main.Ribbon, "Pages")));
                    Assert.Empty(Texts(Strip(main.Ribbon, "Items")));
                }
            }
        }

        [Fact]
        public void ReopenedRtfDocumentKeepsItsFormatting() {
            using (var application = OfficeApp.Start()) {
                // The stored letter is RTF with a bold run, so the editor has to load the format
                // and not just the plain text.
                Guid key = OfficeApp.Save(application, d => d.Letter = @"{\rtf1\ansi\pard\b Second letter\par}");
                using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument), key)) {
                    var letter = OfficeApp.Editor<RichTextPropertyEditor>(form, "Letter");
                    RichEditControl editor = letter.RichEditControl;
                    OfficeApp.Focus(editor);
                    // The caret is moved to the end first, so the selection checked below can only
                    // come from the Ctrl+A.
                    editor.Select(editor.TextLength, 0);
                    // ProcessCmdKey is called by reflection with an empty Message, sending Ctrl+A
                    // through the control's shortcut handling as a keystroke would.
                    typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { new Message(), Keys.Control | Keys.A });
                    // Trim ignores the whitespace that a selected paragraph end adds to the text.
                    Assert.Equal("Second letter", editor.SelectedText.Trim());
                    Assert.True(editor.SelectionFont.Bold);
                    // Loading, focusing and selecting must not mark the document as changed.
                    Assert.False(editor.Modified);
                    // Written back, read again and written again, the letter stays as it was.
                    letter.WriteValue();
                    // WriteValue copies the control's content into the object's Letter, and the
                    // bold run is still there as RTF.
                    string written = ((OfficeDocument)form.View.CurrentObject).Letter;
                    Assert.Contains(@"\b Second letter", written);
                    letter.ReadValue();
                    letter.WriteValue();
                    // Comparing the whole string checks the read-and-write round trip character
                    // for character, not just the visible text.
                    Assert.Equal(written, ((OfficeDocument)form.View.CurrentObject).Letter);
                    // A change of formatting alone is a change of the document.
                    editor.SelectAll();
                    // ToggleFontBold on an all-bold selection turns bold off, so only formatting
                    // changes while the text stays the same.
                    editor.CreateCommand(DevExpress.XtraRichEdit.Commands.RichEditCommandId.ToggleFontBold).Execute();
                    Assert.True(editor.Modified);
                    // LastError is the assertion message, so a failed save reports why.
                    Assert.True(form.Save(), form.LastError);
                }
                // Load reads through a new object space, so the saved RTF has no \b left after the
                // whole text was unbolded.
                Assert.DoesNotContain(@"\b", OfficeApp.Load(application, key).Letter);
            }
        }

        [Fact]
        public void ListCellEditorClosesOnEscapeOrAnotherCellAndADoubleClickOpensTheRow() {
            using (var application = OfficeApp.Start()) {
                // One saved row with a name and an RTF letter gives the grid a row 0.
                OfficeApp.Save(application, d => { d.Name = "Row"; d.Letter = @"{\rtf1\ansi In a cell\par}"; });
                using (MainForm main = OfficeApp.ShowList(application, typeof(OfficeDocument))) {
                    // The list's GridListEditor exposes the GridView that owns the active cell
                    // editor.
                    var editor = (GridListEditor)((ListView)main.CurrentView).Editor;
                    DataGridView grid = main.ListControl.Grid;
                    // Making Letter the current cell opens a rich-text cell editor, which is kept
                    // so the test can later check that it was disposed.
                    grid.CurrentCell = grid.Rows[0].Cells["Letter"];
                    Control cellEditor = editor.GridView.ActiveEditor;
                    // Escape sent through OnKeyDown closes the cell editor and disposes its
                    // control.
                    Raise(grid, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                    Application.DoEvents();
                    Assert.Null(editor.GridView.ActiveEditor);
                    Assert.True(cellEditor.IsDisposed);
                    // Page is also a rich-text column, so moving there opens an editor again.
                    // Moving on to Name, a plain column, closes it.
                    grid.CurrentCell = grid.Rows[0].Cells["Page"];
                    Assert.NotNull(editor.GridView.ActiveEditor);
                    grid.CurrentCell = grid.Rows[0].Cells["Name"];
                    Assert.Null(editor.GridView.ActiveEditor);

                    // A double-click on the Letter cell: the first click opens the cell editor, the second lands on it.
                    System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(grid.Columns["Letter"].Index, 0, false);
                    // The down and up 5 pixels inside the Letter cell's display rectangle make the
                    // first click. It sets Letter as the current cell and opens its editor.
                    Raise(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0));
                    Raise(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0));
                    Assert.Equal("Letter", grid.Columns[grid.CurrentCell.ColumnIndex].Name);
                    // The second press goes to the open editor's first child at that child's own
                    // coordinates, which counts as the double-click that opens the row.
                    Raise(editor.GridView.ActiveEditor.Controls[0], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                    // Single also proves that exactly one detail form was opened.
                    DetailForm opened = Application.OpenForms.OfType<DetailForm>().Single();
                    // The opened form shows the name Row, so the row under the cell is the one
                    // that opened.
                    Assert.Equal("Row", opened.GetEditorControl("Name").Text);
                    opened.Close();
                }
            }
        }
    }
}
