/*
 * Declares three option enums; only AssociationPermissionsMode is Serializable, and each enum's
 * first member is its zero default.
 */
using System;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Security {
    public enum CriteriaLevel { Object, Member }
    [Serializable]
    public enum AssociationPermissionsMode { Manual, Auto, ExtendedAuto }
    public enum CompareTypeMode { Equals, IsAssignable, IsAssignableOrInstance }
}
