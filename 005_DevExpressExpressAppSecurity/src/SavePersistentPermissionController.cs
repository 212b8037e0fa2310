/*
 * In detail views of persistent permissions, marks the current object as modified whenever any
 * IPermission object in the object space changes.
 */
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Base.Security;
using System;
using System.Security;

namespace DevExpress.ExpressApp.Security {
    public class SavePersistentPermissionController : ViewController<DetailView> {
        public SavePersistentPermissionController() : base() {
            TargetObjectType = typeof(IPersistentPermission);
        }
        protected override void OnActivated() {
            base.OnActivated();
            ObjectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
        }
        void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e) {
            // A change to the inner permission makes its persistent owner modified, so the owner
            // is included in the next save.
            if(e.Object is IPermission) {
                ObjectSpace.SetModified(View.CurrentObject);
            }
        }
        protected override void OnDeactivated() {
            // Unsubscribing here keeps a deactivated view from reacting to object-space changes.
            ObjectSpace.ObjectChanged -= ObjectSpace_ObjectChanged;
            base.OnDeactivated();
        }
    }
}
