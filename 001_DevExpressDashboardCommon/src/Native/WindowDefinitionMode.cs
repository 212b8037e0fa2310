/*
 * Nine members: Specific, then axis 1, axis 2 and both axes in each order, then the same four
 * again for groups in the axes.
 */
namespace DevExpress.DashboardCommon.Native {
    public enum WindowDefinitionMode {
        Specific,
        Axis1,
        Axis2,
        Axis1AndAxis2,
        Axis2AndAxis1,
        GroupsInAxis1,
        GroupsInAxis2,
        GroupsInAxis1AndAxis2,
        GroupsInAxis2AndAxis1
    }
}
