/*
 * Supplies the ItemPath value of IModelNavigationItemPath as the model node's own Path; the cast
 * throws when the item is not a ModelNode.
 */
using System;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Model;
namespace DevExpress.ExpressApp.Security
{
    [DomainLogic(typeof(IModelNavigationItemPath))]
    public static class ModelNavigationItemPathDomainLogic
    {
        public static String Get_ItemPath(IModelNavigationItemPath item)
        {
            return ((ModelNode)item).Path;
        }
    }
}
