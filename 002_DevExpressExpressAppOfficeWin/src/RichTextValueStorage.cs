/*
 * Three interchangeable strategies move a RichEditControl's document to and from a property value:
 * as an RTF string, an HTML string or OpenXML bytes. SetValue casts the value directly, so a value
 * of another type throws InvalidCastException, while null passes the cast.
 */
using System.ComponentModel;
using DevExpress.XtraRichEdit;

namespace DevExpress.ExpressApp.Office.Win {
	public class RichTextRtfValueStorage : IRichTextValueStorage {
		public object GetValue(RichEditControl control) {
            return control.RtfText;
		}
		public void SetValue(RichEditControl control, object propertyValue) {
            control.RtfText = (string)propertyValue;
		}
	}
	public class RichTextHtmlValueStorage : IRichTextValueStorage {
		public object GetValue(RichEditControl control) {
            return control.HtmlText;
		}
		public void SetValue(RichEditControl control, object propertyValue) {
            control.HtmlText = (string)propertyValue;
		}
	}
	public class RichTextOpenXmlValueStorage : IRichTextValueStorage {
        public object GetValue(RichEditControl control) {
            return control.OpenXmlBytes;
        }
		public void SetValue(RichEditControl control, object propertyValue) {
            control.OpenXmlBytes = (byte[])propertyValue;
        }
	}
    /// <summary>
    /// These three subclasses add no behavior; the attributes hide them from property grids and
    /// IntelliSense while keeping them usable under these names.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class RtfValueStorage : RichTextRtfValueStorage { }
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class HtmlValueStorage : RichTextHtmlValueStorage { }
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class OpenXmlValueStorage : RichTextOpenXmlValueStorage { }
}
