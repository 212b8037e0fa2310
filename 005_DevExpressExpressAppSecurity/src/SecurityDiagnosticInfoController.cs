/*
 * Adds a "Security Diagnostic" item to the single-choice action of DiagnosticInfoController in
 * detail views of secured types. It does this only when no diagnostic-capable adapter provider
 * reports client security mode for the view's object space. Choosing the item opens a read-only
 * modal popup that shows a SecurityDiagnosticInfoObject built from the view's type, current object
 * and object space. Deactivation removes the item and the handler that activation added.
 */
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Security {
    public class SecurityDiagnosticInfoController : ViewController<DetailView> {
        SingleChoiceAction singleChoiceAction;
        ChoiceActionItem choiceActionItem;
        const string diagnosticInfoItemCaption = "Security Diagnostic";
        protected override void OnActivated() {
            base.OnActivated();
            // Client mode applies when a provider that can handle this object space and supports
            // diagnostics reports SecuritySystemMode.Client; providers without ISupportDiagnostic
            // are ignored.
            bool isClientSecurityMode = IsGrantedAdapter.GetAllAdapterProviders()
                .Where(p => p.CanHandle(ObjectSpace))
                .OfType<ISupportDiagnostic>()
                .FirstOrDefault(p => p.GetSecuritySystemMode(ObjectSpace) == SecuritySystemMode.Client) != null;
            if(SecurityStrategy.IsSecuredType(View.ObjectTypeInfo.Type) && !isClientSecurityMode) {
                DiagnosticInfoController diagnosticInfoController = Frame.GetController<DiagnosticInfoController>();
                if(diagnosticInfoController != null) {
                    // Uses the first SingleChoiceAction among that controller's actions; if there
                    // is none, nothing is added.
                    singleChoiceAction = (SingleChoiceAction)diagnosticInfoController.Actions.FirstOrDefault(p => p is SingleChoiceAction);
                    if(singleChoiceAction != null) {
                        choiceActionItem = new ChoiceActionItem(diagnosticInfoItemCaption, diagnosticInfoItemCaption, null);
                        singleChoiceAction.Items.Add(choiceActionItem);
                        singleChoiceAction.Execute += SingleChoiceAction_Execute;
                    }
                }
            }
        }
        void SingleChoiceAction_Execute(object sender, SingleChoiceActionExecuteEventArgs e) {
            // The Execute event is shared with the action's other items, so only this controller's
            // item is handled here.
            if(e.SelectedChoiceActionItem == choiceActionItem) {
                SecurityDiagnosticInfoObject diagnosticInfo = new SecurityDiagnosticInfoObject(View.ObjectTypeInfo.Type, View.CurrentObject, View.ObjectSpace);
                NonPersistentObjectSpace nonPersistentObjectSpace = new NonPersistentObjectSpace(Application.TypesInfo);
                // The non-persistent space is linked to the view's object space, so the diagnostic
                // object can reach the inspected data.
                nonPersistentObjectSpace.AdditionalObjectSpaces.Add(View.ObjectSpace);
                DetailView detailView = Application.CreateDetailView(nonPersistentObjectSpace, diagnosticInfo, (View)null);
                detailView.ViewEditMode = ViewEditMode.View;
                e.ShowViewParameters.CreatedView = detailView;
                e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
                e.ShowViewParameters.Context = TemplateContext.PopupWindow;
                // A DialogController supplies the popup's dialog buttons.
                e.ShowViewParameters.Controllers.Add(Application.CreateController<DialogController>());
            }
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
            // Both fields are set only when the item was added, so this undoes exactly what
            // activation did and keeps the item from being added twice.
            if(singleChoiceAction != null && choiceActionItem != null) {
                singleChoiceAction.Items.Remove(choiceActionItem);
                singleChoiceAction.Execute -= SingleChoiceAction_Execute;
            }
        }
    }
}
