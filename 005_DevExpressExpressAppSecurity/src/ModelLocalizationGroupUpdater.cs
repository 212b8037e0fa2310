/*
 * Extends the generated localization groups of the application model when the generator visits
 * them. Under Localization/Enums it adds a group for the ObjectAccess enumeration with default
 * captions. Under Localization/Security it adds two items whose values are captions taken from
 * PermissionTargetBusinessClassListConverter.
 */
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Model.Core;
namespace DevExpress.ExpressApp.Security {
    public class ModelLocalizationGroupUpdater : ModelNodesGeneratorUpdater<ModelLocalizationGroupGenerator> {
        public override void UpdateNode(DevExpress.ExpressApp.Model.Core.ModelNode node) {
            // The group is added only when no child named with the enum's full name exists yet,
            // and its captions are generated with the DoNotCovert naming style.
            if (node.Id == "Enums" && node.Parent.Id == "Localization" && node[typeof(ObjectAccess).FullName] == null) {
                EnumDescriptor.GenerateDefaultCaptions(node.AddNode<IModelLocalizationGroup>(typeof(ObjectAccess).FullName), typeof(ObjectAccess), CompoundNameConvertStyle.DoNotCovert);
            }
            if (node.Id == "Security" && node.Parent.Id == "Localization") {
                IModelLocalizationItem allBusinessClassesItem = node.AddNode<IModelLocalizationItem>("AllBusinessClasses");
                allBusinessClassesItem.Value = PermissionTargetBusinessClassListConverter.CommonBaseObjectTypeCaption;
                IModelLocalizationItem allPersistentBusinessClassesItem = node.AddNode<IModelLocalizationItem>("AllPersistentBusinessClasses");
                allPersistentBusinessClassesItem.Value = PermissionTargetBusinessClassListConverter.PersistentBaseObjectTypeCaption;
            }
        }
    }
}
