using System;
using RemObjects.SDK;

namespace Syderex.Module {
	#region IScaleService
  [RemObjects.SDK.ServiceContractAttribute()]
  public partial interface IScaleService : RemObjects.SDK.IROService {
    
    /// <summary>
    /// Returns a list of scales and changes the selected column accordingly
    /// </summary>
    [RemObjects.SDK.MethodResultAttribute(null, "GetScalesResult")]
    ScaleData[] GetScales();
    
    /// <summary>
    /// Returns information about a given scale and changes the current scale to this one
    /// </summary>
    [RemObjects.SDK.MethodResultAttribute(null, "GetScaleResult")]
    ScaleData GetScale(System.Guid Scale);
    
    /// <summary>
    /// Zero the selected scale
    /// </summary>
    [RemObjects.SDK.MethodResultAttribute(null, "ZeroScaleResult")]
    bool ZeroScale(System.Guid Scale, string Password);
    
    /// <summary>
    /// Reboot the selected scale
    /// </summary>
    [RemObjects.SDK.MethodResultAttribute(null, "RebootResult")]
    bool Reboot(System.Guid Scale, string Password);
    
    /// <summary>
    /// Refresh the scale list
    /// </summary>
    void Refresh();
  }
	#endregion

	#region IScaleService_Async
	/// <summary>
	/// AsyncProxy interface for 'ScaleService'
	/// </summary>
  public partial interface IScaleService_Async : IROService_Async {
		#region GetScales
    /// <summary>
    /// Returns a list of scales and changes the selected column accordingly
    /// </summary>
    /// <returns>Async result object</returns>
    global::System.IAsyncResult BeginGetScales(global::System.AsyncCallback ___callback, object ___userData);

    /// <summary>
    /// Wait for and retrieve the result object for a call to 'GetScales'
    /// </summary>
    /// <param name="___asyncResult">The result-object returned from the begin...-method call</param>
    /// <returns>Result object as returned by the actual service method</returns>
    ScaleData[] EndGetScales(global::System.IAsyncResult ___asyncResult);

    /// <summary>
    /// Returns a list of scales and changes the selected column accordingly
    /// </summary>
    /// <returns>Task object for awaiting end-result</returns>
    global::System.Threading.Tasks.Task<ScaleData[]> GetScalesAsync();
		#endregion
    
		#region GetScale
    /// <summary>
    /// Returns information about a given scale and changes the current scale to this one
    /// </summary>
    /// <returns>Async result object</returns>
    global::System.IAsyncResult BeginGetScale(System.Guid Scale, global::System.AsyncCallback ___callback, object ___userData);

    /// <summary>
    /// Wait for and retrieve the result object for a call to 'GetScale'
    /// </summary>
    /// <param name="___asyncResult">The result-object returned from the begin...-method call</param>
    /// <returns>Result object as returned by the actual service method</returns>
    ScaleData EndGetScale(global::System.IAsyncResult ___asyncResult);

    /// <summary>
    /// Returns information about a given scale and changes the current scale to this one
    /// </summary>
    /// <returns>Task object for awaiting end-result</returns>
    global::System.Threading.Tasks.Task<ScaleData> GetScaleAsync(System.Guid Scale);
		#endregion
    
		#region ZeroScale
    /// <summary>
    /// Zero the selected scale
    /// </summary>
    /// <returns>Async result object</returns>
    global::System.IAsyncResult BeginZeroScale(System.Guid Scale, string Password, global::System.AsyncCallback ___callback, object ___userData);

    /// <summary>
    /// Wait for and retrieve the result object for a call to 'ZeroScale'
    /// </summary>
    /// <param name="___asyncResult">The result-object returned from the begin...-method call</param>
    /// <returns>Result object as returned by the actual service method</returns>
    bool EndZeroScale(global::System.IAsyncResult ___asyncResult);

    /// <summary>
    /// Zero the selected scale
    /// </summary>
    /// <returns>Task object for awaiting end-result</returns>
    global::System.Threading.Tasks.Task<bool> ZeroScaleAsync(System.Guid Scale, string Password);
		#endregion
    
		#region Reboot
    /// <summary>
    /// Reboot the selected scale
    /// </summary>
    /// <returns>Async result object</returns>
    global::System.IAsyncResult BeginReboot(System.Guid Scale, string Password, global::System.AsyncCallback ___callback, object ___userData);

    /// <summary>
    /// Wait for and retrieve the result object for a call to 'Reboot'
    /// </summary>
    /// <param name="___asyncResult">The result-object returned from the begin...-method call</param>
    /// <returns>Result object as returned by the actual service method</returns>
    bool EndReboot(global::System.IAsyncResult ___asyncResult);

    /// <summary>
    /// Reboot the selected scale
    /// </summary>
    /// <returns>Task object for awaiting end-result</returns>
    global::System.Threading.Tasks.Task<bool> RebootAsync(System.Guid Scale, string Password);
		#endregion
    
		#region Refresh
    /// <summary>
    /// Refresh the scale list
    /// </summary>
    /// <returns>Async result object</returns>
    global::System.IAsyncResult BeginRefresh(global::System.AsyncCallback ___callback, object ___userData);

    /// <summary>
    /// Wait for and retrieve the result object for a call to 'Refresh'
    /// </summary>
    /// <param name="___asyncResult">The result-object returned from the begin...-method call</param>
    void EndRefresh(global::System.IAsyncResult ___asyncResult);

    /// <summary>
    /// Refresh the scale list
    /// </summary>
    /// <returns>Task object for awaiting end-result</returns>
    global::System.Threading.Tasks.Task RefreshAsync();
		#endregion
  }
	#endregion
}
