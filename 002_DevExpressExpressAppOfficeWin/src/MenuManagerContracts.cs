/*
 * Declares the menu-manager options and contracts for Office editors. A model setting of type
 * DefaultMenuManagerType resolves to a concrete MenuManagerType. Editors expose that result
 * through ISupportMenuManager, and a controller builds a ribbon or bars for them.
 */
using System.Collections.Generic;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Layout;
using DevExpress.ExpressApp.Win.Layout;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon;
using DevExpress.Utils;
using DevExpress.ExpressApp.Win.Utils;
using DevExpress.ExpressApp.Office;
using DevExpress.XtraBars;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Office.Win;

namespace DevExpress.ExpressApp.Office.Win
    {
    /// <summary>
    /// SpreadsheetPropertyEditor maps Default to Ribbon when the application form style is Ribbon
    /// and to Bars otherwise; Bars and None map to the same-named MenuManagerType values.
    /// </summary>
    public enum DefaultMenuManagerType { Default, Bars, None }
    public enum MenuManagerType { Ribbon, Bars, None }
    public interface IMenuManagerController {
        void SetFrame(Frame frame);
        bool CreateRibbon(PropertyEditor editor, RibbonControl ribbonControlToMerge);
        void CreateBars(PropertyEditor editor);
        void SetupOfficeControl(PropertyEditor editor);
        MenuManagerType GetMenuManagerType();
        IEnumerable<PropertyEditor> GetPropertyEditors();
        }

    public interface ISupportMenuManager {
        MenuManagerType MenuManagerType { get; set; }
        }
    }
