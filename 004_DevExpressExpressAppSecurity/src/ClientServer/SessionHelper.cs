/*
 * Walks down chains of sessions whose object layer is a SessionObjectLayer. GetRealSession goes to
 * the innermost session, and GetSession stops at the first session whose layer is secured.
 */
using DevExpress.Xpo;
namespace DevExpress.ExpressApp.Security.ClientServer {
	public static class SessionHelper {
		public static Session GetRealSession(Session session) {
			Session result = session;
			if(session.ObjectLayer is SessionObjectLayer) {
				result = GetRealSession(((SessionObjectLayer)session.ObjectLayer).ParentSession);
			}
			return result;
		}
		public static Session GetSession(Session session) {
			Session result = session;
			if(session.ObjectLayer is SessionObjectLayer) {
				// A secured layer stops the walk and returns the session that owns it, not its
				// parent.
				if(session.ObjectLayer is SecuredSessionObjectLayer) {
					result = session;
				}
				else {
					result = GetSession(((SessionObjectLayer)session.ObjectLayer).ParentSession);
				}
			}
			return result;
		}
	}
}
