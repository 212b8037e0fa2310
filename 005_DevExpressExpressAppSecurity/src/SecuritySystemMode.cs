namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// Undefined is zero, so an unset mode reads as Undefined. The cached-request names that the
    /// ORM adapter providers report are the same modes.
    /// </summary>
    public enum SecuritySystemMode { Undefined, UI, Integrated, Client, UICachedRequest = UI, IntegratedCachedRequest = Integrated, ClientServerCachedRequest = Client }
}
