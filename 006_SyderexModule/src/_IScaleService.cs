using RemObjects.SDK.Server;

namespace Syderex.Module {

  /// <summary>
  /// Synchronous contract of the remote scale service. Scales are identified by their
  /// ScaleDefinition Oid.
  /// </summary>
  public interface IScaleService : RemObjects.SDK.IROService {
    /// <summary>
    ///  Return all scales
    /// </summary>
    Syderex.Module.ScaleData[] GetScales();
    /// <summary>
    ///  Return scale data
    /// </summary>
    /// <param name="Scale">Unique ScaleDefinition ID</param>
    Syderex.Module.ScaleData GetScale(global::System.Guid Scale);
    /// <summary>
    ///  return true when sucessful
    /// </summary>
    /// <param name="Scale">The ScaleDefninition Oid</param>
    /// <param name="Password">The password protecting the zero operation</param>
    bool ZeroScale(global::System.Guid Scale, string Password);
    /// <summary>
    ///  return true when sucessful
    /// </summary>
    /// <param name="Scale">The ScaleDefninition Oid</param>
    /// <param name="Password">The password protecting the reboot action</param>
    bool Reboot(global::System.Guid Scale, string Password);
    /// <summary>
    ///  Refresh Scale Objectspace 
    /// </summary>
    void Refresh();
  }

  /// <summary>
  /// Asynchronous counterpart. Each operation has a Begin/End pair and a Task form. Every Begin
  /// call must be completed by its End call with the returned IAsyncResult to obtain the result or
  /// the exception.
  /// </summary>
  public interface IScaleService_Async : RemObjects.SDK.IROService_Async {

    /// <summary>
    ///  Return all scales
    /// </summary>
    System.IAsyncResult BeginGetScales(System.AsyncCallback ___callback, object ___userData);

    /// <summary>
    /// Takes the IAsyncResult returned by BeginGetScales and waits until the call has finished.
    /// </summary>
    Syderex.Module.ScaleData[] EndGetScales(System.IAsyncResult ___asyncResult);

    /// <summary>
    ///  Return all scales
    /// </summary>
    System.Threading.Tasks.Task<Syderex.Module.ScaleData[]> GetScalesAsync();

    /// <summary>
    ///  Return scale data
    /// </summary>
    /// <param name="Scale">Unique ScaleDefinition ID</param>
    System.IAsyncResult BeginGetScale(global::System.Guid Scale, System.AsyncCallback ___callback, object ___userData);

    /// <summary>
    /// Takes the IAsyncResult from BeginGetScale and yields that scale's data.
    /// </summary>
    Syderex.Module.ScaleData EndGetScale(System.IAsyncResult ___asyncResult);

    /// <summary>
    ///  Return scale data
    /// </summary>
    /// <param name="Scale">Unique ScaleDefinition ID</param>
    System.Threading.Tasks.Task<Syderex.Module.ScaleData> GetScaleAsync(global::System.Guid Scale);

    /// <summary>
    ///  return true when sucessful
    /// </summary>
    /// <param name="Scale">The ScaleDefninition Oid</param>
    /// <param name="Password">The password protecting the zero operation</param>
    System.IAsyncResult BeginZeroScale(global::System.Guid Scale, string Password, System.AsyncCallback ___callback, object ___userData);

    /// <summary>
    /// Completes BeginZeroScale. The result has the same meaning as in ZeroScale.
    /// </summary>
    bool EndZeroScale(System.IAsyncResult ___asyncResult);

    /// <summary>
    ///  return true when sucessful
    /// </summary>
    /// <param name="Scale">The ScaleDefninition Oid</param>
    /// <param name="Password">The password protecting the zero operation</param>
    System.Threading.Tasks.Task<bool> ZeroScaleAsync(global::System.Guid Scale, string Password);

    /// <summary>
    ///  return true when sucessful
    /// </summary>
    /// <param name="Scale">The ScaleDefninition Oid</param>
    /// <param name="Password">The password protecting the reboot action</param>
    System.IAsyncResult BeginReboot(global::System.Guid Scale, string Password, System.AsyncCallback ___callback, object ___userData);

    /// <summary>
    /// Completes BeginReboot. The result has the same meaning as in Reboot.
    /// </summary>
    bool EndReboot(System.IAsyncResult ___asyncResult);

    /// <summary>
    ///  return true when sucessful
    /// </summary>
    /// <param name="Scale">The ScaleDefninition Oid</param>
    /// <param name="Password">The password protecting the reboot action</param>
    System.Threading.Tasks.Task<bool> RebootAsync(global::System.Guid Scale, string Password);

    /// <summary>
    ///  Refresh Scale Objectspace 
    /// </summary>
    System.IAsyncResult BeginRefresh(System.AsyncCallback ___callback, object ___userData);

    /// <summary>
    /// Completes BeginRefresh. It returns nothing, but it still has to be called to observe
    /// failures.
    /// </summary>
    void EndRefresh(System.IAsyncResult ___asyncResult);

    /// <summary>
    ///  Refresh Scale Objectspace 
    /// </summary>
    System.Threading.Tasks.Task RefreshAsync();
  }



  /// <summary>
  /// Gives module code both forms of the same service, synchronous and asynchronous.
  /// </summary>
  internal interface IServerAccess {
    IScaleService ScaleService {
      get;
    }
    IScaleService_Async ScaleServiceAsync {
      get;
    }
  }

}
