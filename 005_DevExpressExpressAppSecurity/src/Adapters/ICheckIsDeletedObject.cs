/*
 * Checks whether an object is deleted, and whether this checker handles it.
 */
namespace DevExpress.ExpressApp.Security.Adapters {    
    public interface ICheckIsDeletedObject {
        bool IsDeletedObject(object targetObject);
        bool CanHandle(object targetObject);
    }
}
