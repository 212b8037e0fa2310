using System.Windows.Forms;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.Win;
using OfficeExample;
using Xunit;

namespace Syderex.Tests.Office {
    // The form's action bar as a person uses it: Save As turns on while the editor has the focus, and its button leaves the focus there.
    public class ActionsPanelTests {
        [Fact]
        public void SaveAsButtonFollowsTheFocusedEditor() {
            using (var application = OfficeApp.Start())
            using (DetailForm form = OfficeApp.Open(application, typeof(OfficeDocument))) {
                Assert.False(form.ActionsPanel.Controls["Office_SaveAs"].Enabled);
                OfficeApp.Focus(OfficeApp.Editor<RichTextPropertyEditor>(form, "Letter").RichEditControl);
                Control saveAs = form.ActionsPanel.Controls["Office_SaveAs"];
                Assert.True(saveAs.Enabled);
                Assert.False(saveAs.CanSelect);
            }
        }
    }
}
