/*
 * Declares application-model extensions for the Windows Office editors. They add a menu-manager
 * choice under Office Settings, whose visibility is decided by a calculator. They add hidden
 * string slots for saved bar layouts of the rich-text and spreadsheet editors, and a custom height
 * for rich-text list columns.
 */
using DevExpress.ExpressApp.Model;
using System.ComponentModel;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Win.SystemModule;

namespace DevExpress.ExpressApp.Office.Win{
    public interface IModelWinOfficeMenuManagerSettings : IModelNode
    {
        /// <summary>
        /// SpreadsheetPropertyEditor reads this when its model node implements the interface, and
        /// otherwise falls back to Default.
        /// </summary>
        [Category("Office Settings")]
        [ModelBrowsable(typeof(OfficeModelMenuManagerVisibilityCalculator))]
        [DevExpressExpressAppOfficeWinLocalizedDescription("IModelWinOfficeMenuManagerSettingsMenuManagerType")]
        DefaultMenuManagerType MenuManagerType { get; set; }
    }
    public interface IModelBarManagerLayout
    {
        [Browsable(false)]
        string BarManagerLayout { get; set; }
    }
    public interface ISpreadsheetModelBarManagerLayout
    {
        [Browsable(false)]
        string SpreadsheetBarManagerLayout { get; set; }
    }
    public interface IModelRichTextColumn : IModelColumn {
        [Category("Office Settings")]
        [ModelBrowsable(typeof(WinRichTextPropertyEditorCalculator))]
        [DevExpressExpressAppOfficeWinLocalizedDescription("IModelRichTextColumnCustomHeight")]
        int CustomHeight {get;set;}
    }
}
