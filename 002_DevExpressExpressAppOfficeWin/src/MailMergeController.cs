/*
 * Sets up the rich-text property editor named "Template" for mail merge against the view's current
 * object. Once view controls exist, the controller finds that editor and initializes it, either
 * right away or when the editor's control is created. Initialization swaps in a wrapping command
 * factory service, registers an image stream provider, then builds a data source and assigns it to
 * the control's mail-merge options. The factory service and the image provider both get the
 * current object's type info and the same data source, so merge fields and images resolve against
 * one type. While the controller is active, it also adds the MailMerge flag to the rich-edit
 * toolbar type requested through the menu manager controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Services;
using DevExpress.Office.Services;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Office.Win {
    public class MailMergeController : RichTextMailMergeControllerBase {
        MenuManagerController menuManagerController;
        RichTextPropertyEditor propertyEditor;
        XafRichEditCommandFactoryService xafRichEditCommandFactoryService;
        ImageStreamProvider imageStreamProvider;

        protected override void OnActivated() {
            base.OnActivated();
            menuManagerController = Frame.GetController<MenuManagerController>();
            if (menuManagerController != null) {
                menuManagerController.CustomizeRichEditToolbarType += new EventHandler<CustomizeRichEditToolbarTypeEventArgs>(PropertyEditor_CustomizeRichEditToolbarType);
            }
        }
        /// <summary>
        /// The control's existing command factory service is passed into the wrapper before being
        /// replaced, so the wrapper can reach it. The image provider is built on the control's
        /// mail-merge options.
        /// </summary>
        protected virtual void CustomizeInsertMergeField() {
            IRichEditCommandFactoryService richEditCommandFactoryService = propertyEditor.RichEditControl.GetService<IRichEditCommandFactoryService>();
            this.xafRichEditCommandFactoryService = new XafRichEditCommandFactoryService(propertyEditor.RichEditControl, richEditCommandFactoryService);
            propertyEditor.RichEditControl.ReplaceService<IRichEditCommandFactoryService>(xafRichEditCommandFactoryService);
            IUriStreamService uriStreamService = propertyEditor.RichEditControl.GetService<IUriStreamService>();
            this.imageStreamProvider = new ImageStreamProvider(propertyEditor.RichEditControl.Options.MailMerge);
            uriStreamService.RegisterProvider(imageStreamProvider);
        }
        /// <summary>
        /// Detaches the toolbar handler and drops the editor reference. The command factory and
        /// image provider fields stay set until the next initialization.
        /// </summary>
        protected override void OnDeactivated() {
            if (menuManagerController != null) {
                menuManagerController.CustomizeRichEditToolbarType -= new EventHandler<CustomizeRichEditToolbarTypeEventArgs>(PropertyEditor_CustomizeRichEditToolbarType);
            }
            menuManagerController = null;
            propertyEditor = null;
            base.OnDeactivated();
        }
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
            propertyEditor = View.FindItem("Template") as RichTextPropertyEditor;
            // Initialization needs the rich-edit control, so it runs now or is deferred to the
            // editor's ControlCreated event.
            if (propertyEditor.RichEditControl != null) {
                Initialize();
            }
            else {
                propertyEditor.ControlCreated  += new EventHandler<EventArgs>(PropertyEditor_ControlCreated);
            }
        }
        void PropertyEditor_ControlCreated(object sender, EventArgs e) {
            Initialize();
        }
        void Initialize() {
            CustomizeInsertMergeField();
            SetDataSource();
        }
        void PropertyEditor_CustomizeRichEditToolbarType(object sender, CustomizeRichEditToolbarTypeEventArgs e) {
            // The bitwise OR keeps any flags already requested and adds MailMerge.
            e.RichEditToolbarType |= RichEditToolbarType.MailMerge;
        }
        protected override void SetDataSource() {
            // Does nothing without a current object, a found editor and a created control.
            if (ViewCurrentObject != null && propertyEditor != null && propertyEditor.RichEditControl != null) {
                IList dataSource = CreateDataSource();
                // Only CustomizeInsertMergeField sets this field, so before initialization the
                // type info and data source go only to the control.
                if (xafRichEditCommandFactoryService != null) {
                    ITypeInfo typeInfo = Application.TypesInfo.FindTypeInfo(ViewCurrentObject.DataType);
                    xafRichEditCommandFactoryService.TargetTypeInfo = typeInfo;
                    imageStreamProvider.TypeInfo = typeInfo;
                    imageStreamProvider.DataSource = dataSource;
                }
                // The previous source is disposed before it is replaced. Modified is then reset so
                // that assigning the merge source does not leave the document marked as changed.
                DisposeOldDataSource(propertyEditor.RichEditControl.Options.MailMerge.DataSource);
                propertyEditor.RichEditControl.Options.MailMerge.DataSource = dataSource;
                propertyEditor.RichEditControl.Modified = false;
            }
        }
    }
}
