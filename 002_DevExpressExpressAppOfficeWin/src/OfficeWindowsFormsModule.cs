/*
 * Registers the WinForms office integration with the application: it requires the
 * platform-independent office module and adds model extensions, rich text and spreadsheet property
 * editors and the office controllers. It also renames legacy action identifiers in stored models.
 * The mail merge data type comes from the office module when that module sets one. Otherwise this
 * module's own setting is used, exported as a business type and given a Reports navigation item.
 * Setup subscribes to log-off so the in-place document cache is emptied between users.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp;
using DevExpress.Utils;
using DevExpress.ExpressApp.Office;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Editors;
namespace DevExpress.ExpressApp.Office.Win {
    [DXToolboxItem(true)]
    [ToolboxTabName("DX.19.2: XAF Modules")]
    [Description("This module integrates the DevExpress Rich Text Editor and Spreadsheet controls to WinForms XAF applications.")]
    [ToolboxBitmap(typeof(OfficeWindowsFormsModule), "Resources.Toolbox_Module_RichEdit_Win.ico")]
    [ToolboxItemFilter("Xaf.Platform.Win")]
    public sealed class OfficeWindowsFormsModule : ModuleBase, IModelNodeUpdater<IModelAction>, IModelNodeUpdater<IModelActionLink> {
        /// <summary>
        /// Cached by the OfficeModule getter once it is found among the application's modules.
        /// </summary>
        private OfficeModule officeModule;
        private Type mailMergeDataType;
        [Browsable(false)]
        public OfficeModule OfficeModule {
            get {
                // The lookup is retried on each access until an application is attached and the
                // office module is found; a null result is not cached.
                if(officeModule == null && Application != null) {
                    officeModule = OfficeModule.FindOfficeModule(Application.Modules);
                }
                return officeModule;
            }
        }
        [TypeConverter(typeof(Design.BusinessClassTypeConverter<IRichTextMailMergeData>))]
        [DevExpressExpressAppOfficeWinLocalizedDescription("OfficeWindowsFormsModuleRichTextMailMergeDataType")]
        [Browsable(false)]
        public Type RichTextMailMergeDataType
        {
            get
            {
                // A type set on the office module takes precedence, so the setter's value only
                // shows through while that module's type is null.
                if (OfficeModule?.RichTextMailMergeDataType != null) return OfficeModule.RichTextMailMergeDataType;

                return mailMergeDataType;
            }
            set
            {
                // Null clears the setting; any other type is checked against
                // IRichTextMailMergeData before it is stored.
                if (value != null) Guard.TypeArgumentIs(typeof(IRichTextMailMergeData), value, nameof(value));
                mailMergeDataType = value;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public static bool ForcePngIcons {
            // Forwards to the static SVGIconsRemover switch, so the value is shared by every
            // instance rather than held per module.
            get => SVGIconsRemover.Active;
            set => SVGIconsRemover.Active = value;
        }
        /// <summary>
        /// Returns the first matching module in list order, or null when the list holds none.
        /// </summary>
        public static OfficeWindowsFormsModule FindOfficeModule(ModuleList modules) {
            OfficeWindowsFormsModule result = null;
            foreach(ModuleBase module in modules) {
                if(module is OfficeWindowsFormsModule) {
                    result = ((OfficeWindowsFormsModule)(module));
                    break;
                }
            }
            return result;
        }
        public OfficeWindowsFormsModule() : base() {
        }
        public override void Setup(XafApplication application) {
            base.Setup(application);
            // The handler clears the shared in-place document cache on every log-off.
            application.LoggedOff += Application_LoggedOff;
        }
        public override void AddModelNodeUpdaters(IModelNodeUpdaterRegistrator updaterRegistrator) {
            base.AddModelNodeUpdaters(updaterRegistrator);
            // Registered for both node kinds so that actions and the links that refer to them by
            // id are renamed together.
            updaterRegistrator.AddUpdater<IModelAction>(this);
            updaterRegistrator.AddUpdater<IModelActionLink>(this);
        }
        public override void ExtendModelInterfaces(ModelInterfaceExtenders extenders) {
            base.ExtendModelInterfaces(extenders);
            extenders.Add<IModelColumn, IModelRichTextColumn>();
            extenders.Add<IModelOptions, IModelBarManagerLayout>();
            extenders.Add<IModelOptions, ISpreadsheetModelBarManagerLayout>();
            extenders.Add<IModelPropertyEditor, IModelWinOfficeMenuManagerSettings>();
        }
        protected override ModuleTypeList GetRequiredModuleTypesCore() {
            ModuleTypeList result = base.GetRequiredModuleTypesCore();
            result.Add(typeof(OfficeModule));
            return result;
        }
        public override void CustomizeTypesInfo(ITypesInfo typesInfo) {
            base.CustomizeTypesInfo(typesInfo);
            // Runs only when this module supplies the mail merge type. The same test in
            // GetDeclaredExportedTypes keeps the type's export and its navigation item in step.
            if(RichTextMailMergeDataType != null && OfficeModule.RichTextMailMergeDataType == null) {
                ITypeInfo mailMergeDataInfo = typesInfo.FindTypeInfo(RichTextMailMergeDataType);
                if(mailMergeDataInfo != null) {
                    // Any attribute deriving from NavigationItemAttribute counts, so an existing
                    // navigation setting on the type is never overridden.
                    bool isNavigationItemAttributeAvailable = mailMergeDataInfo.Attributes.Any(p => typeof(NavigationItemAttribute).IsAssignableFrom(p.GetType()));
                    if(!isNavigationItemAttributeAvailable) {
                        NavigationItemAttribute navigationItemAttribute = new NavigationItemAttribute("Reports");
                        mailMergeDataInfo.AddAttribute(navigationItemAttribute);
                    }
                }
            }
        }
        public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) {
            // This module brings no database updaters.
            return ModuleUpdater.EmptyModuleUpdaters;
        }
        protected override void RegisterEditorDescriptors(EditorDescriptorsFactory editorDescriptorsFactory) {
            // Rich text editing is registered for byte[] and string members; spreadsheet editing
            // is registered only for byte[] members.
            editorDescriptorsFactory.RegisterPropertyEditor("RichTextPropertyEditor", typeof(byte[]), typeof(RichTextPropertyEditor), false);
            editorDescriptorsFactory.RegisterPropertyEditor("RichTextPropertyEditor", typeof(string), typeof(RichTextPropertyEditor), false);
            editorDescriptorsFactory.RegisterPropertyEditor("SpreadsheetPropertyEditor", typeof(byte[]), typeof(SpreadsheetPropertyEditor), false);
        }
        protected override IEnumerable<Type> GetDeclaredControllerTypes() {
            return new Type[]
            {
                    typeof(MenuManagerController),
                    typeof(OfficeActionsController),
                    typeof(MailMergeController),
                    typeof(OfficeMenuManagerController),
                    typeof(ShowDocumentInPopupController),
                    typeof(RichTextGridController),
                    typeof(ShowInDocumentController),
                    typeof(RichTextServiceController),
                    typeof(SpreadsheetMenuManagerController),
                    typeof(SpreadsheetServiceController),
                    typeof(SpreadsheetShowDocumentInPopupController),
                    typeof(RichTextSynchronizationContextController),
                    typeof(SpreadsheetSynchronizationContextController),
                    typeof(OfficeMasterListViewController),
                    typeof(OfficeSynchronizationContextController),
                    typeof(OfficeDocumentManagerController)
            };
        }
        protected override IEnumerable<Type> GetRegularTypes() {
            return new Type[] { typeof(IModelWinOfficeMenuManagerSettings), typeof(IModelRichTextColumn) };
        }
        protected override IEnumerable<Type> GetDeclaredExportedTypes() {
            // Example: with RichTextMailMergeDataType set only on this module, that single type is
            // exported. If the office module sets its own type, nothing is exported from here.
            if(RichTextMailMergeDataType != null && OfficeModule.RichTextMailMergeDataType == null)
                return new Type[] { RichTextMailMergeDataType };
            return Type.EmptyTypes;
        }
        public void UpdateNode(IModelAction node, IModelApplication application) {
            // Legacy identifiers are mapped to their office names and any other id is left
            // unchanged. Example: a node with id SaveAs becomes Office_SaveAs.
            if(node.Id == "RichEdit_Open") { node.Id = "Office_Open"; }
            if(node.Id == "SaveAs") { node.Id = "Office_SaveAs"; }
        }
        public void UpdateNode(IModelActionLink node, IModelApplication application) {
            // Uses the same mapping as the action updater, so each link still points at its
            // renamed action.
            if(node.ActionId == "RichEdit_Open") { node.ActionId = "Office_Open"; }
            if(node.ActionId == "SaveAs") { node.ActionId = "Office_SaveAs"; }
        }
        private void Application_LoggedOff(object sender, EventArgs e) {
            RichTextShowInDocumentControllerBase.ClearInplaceDocumentCache();
        }
    }
}
