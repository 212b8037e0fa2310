/*
 * Model extension with one read-only ItemPath string in the Misc category.
 */
using System.ComponentModel;
using DevExpress.ExpressApp.Model;
namespace DevExpress.ExpressApp.Security {
    [ModelPersistentName("ItemPath")]
    public interface IModelNavigationItemPath {
        [Category("Misc")]
        string ItemPath { get; }
    }
}
