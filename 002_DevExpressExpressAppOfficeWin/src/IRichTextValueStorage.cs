/*
 * Moves a rich-text property value into and out of a RichEditControl.
 */
using DevExpress.XtraRichEdit;

namespace DevExpress.ExpressApp.Office.Win {
    public interface IRichTextValueStorage {
        void SetValue(RichEditControl control, object propertyValue);
        object GetValue(RichEditControl control);
    }
}
