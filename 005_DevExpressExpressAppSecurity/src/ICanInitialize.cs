/*
 * Initialization hooks: one from an object space and SecurityStrategyComplex, one for a new user.
 */
namespace DevExpress.ExpressApp.Security {
    public interface ICanInitialize {
        void Initialize(DevExpress.ExpressApp.IObjectSpace objectSpace, SecurityStrategyComplex security);
    }
    public interface ICanInitializeNewUser {
        void InitializeNewUser(DevExpress.ExpressApp.IObjectSpace objectSpace, object user);
    }
}
