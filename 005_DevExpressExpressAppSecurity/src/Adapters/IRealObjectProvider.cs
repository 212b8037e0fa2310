/*
 * Maps an object space to its real one and loads an object there.
 */
namespace DevExpress.ExpressApp.Security.Adapters {
    public interface IRealObjectProvider {
        IObjectSpace GetRealObjectSpace(IObjectSpace objectSpace);
        object GetRealObject(object targetObject, IObjectSpace objectSpace);         
    }    
}
