namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// Undefined is zero, so an unset mode reads as Undefined.
    /// </summary>
    public enum SecuritySystemMode { Undefined, UI, Integrated, Client }
}
