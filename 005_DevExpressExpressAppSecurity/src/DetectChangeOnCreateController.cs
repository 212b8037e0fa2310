/*
 * When a detail view opens on a newly created object whose type has NeedDetectChangeOnCreate,
 * reads the object space's ModifiedObjects.
 */
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

namespace DevExpress.ExpressApp.Security {
    public class DetectChangeOnCreateController : ViewController<DetailView> {
        protected override void OnActivated() {
            base.OnActivated();
            // Takes the first selected object, or null when nothing is selected, in which case no
            // detection runs.
            var currentObject = View.SelectedObjects.OfType<object>().FirstOrDefault();
            TryDetectChanges(currentObject, View.ObjectTypeInfo, View.ObjectSpace);
        }
        protected void TryDetectChanges(object obj, ITypeInfo typeInfo, IObjectSpace objectSpace) {
            if(IsNeedDetectChange(obj, typeInfo, objectSpace)) {
                DetectChange(objectSpace);
            }
        }
        bool IsNeedDetectChange(object obj, ITypeInfo typeInfo, IObjectSpace objectSpace) {
            // All three inputs must be non-null, the type must have the attribute, and the object
            // must still be new and unsaved.
            return typeInfo != null && obj != null && objectSpace != null && typeInfo.FindAttribute<NeedDetectChangeOnCreate>() != null && objectSpace.IsNewObject(obj);
        }
        void DetectChange(IObjectSpace objectSpace) {
            var modifiedObjects = objectSpace.ModifiedObjects;
            // Nothing is done with the collection or its enumerator; any effect comes from the
            // object space evaluating ModifiedObjects.
            modifiedObjects.GetEnumerator();
        }
    }
}
