/*
 * No grant, or an allow or deny decided by type or by member.
 */
namespace DevExpress.ExpressApp.Security {
    public enum TypeOfMemberGranted { Nothing, AllowByType, AllowByMember, DenyByType, DenyByMember }
}
