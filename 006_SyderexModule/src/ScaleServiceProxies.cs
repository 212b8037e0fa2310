/*
 * Gives client-side access to the remote ScaleService over RemObjects SDK. The synchronous proxy
 * turns each call into one request message. It takes a message, initializes it with the library
 * "ScaleLibrary", the interface name and the method name, writes the arguments, finalizes and
 * dispatches it on the channel, reads the "Result" field, and releases the message in a finally
 * block. The asynchronous proxy splits these steps into a Begin method, which dispatches, and an
 * End method, which reads the result from the message carried by the IAsyncResult; its Task
 * methods wrap that pair. The Co factories build either proxy, and ServerAccess keeps one channel
 * and message and hands out new proxies that share them.
 */
using System.Reflection;
using System;
using RemObjects.SDK;
using RemObjects.SDK.Types;

namespace Syderex.Module {
  #region Proxies
  #region ScaleService_Proxy
  /// <summary>
  /// Proxy for ScaleService
  /// </summary>
  public class ScaleService_Proxy : Proxy, IScaleService, IROService {

    /// <summary>
    /// The message-and-channel overloads use the given pair; the others leave the base class to set
    /// up the connection from a remote service, a Uri or a URL string.
    /// </summary>
    public ScaleService_Proxy(IMessage message, IClientChannel clientChannel) : base(message, clientChannel) { }
    public ScaleService_Proxy(IMessage message, IClientChannel clientChannel, string interfaceName) : base(message, clientChannel, interfaceName) { }
    public ScaleService_Proxy(IRemoteService remoteService) : base(remoteService) { }
    public ScaleService_Proxy(IRemoteService remoteService, string interfaceName) : base(remoteService, interfaceName) { }
    public ScaleService_Proxy(System.Uri uri) : base(uri) { }
    public ScaleService_Proxy(string url) : base(url) { }
    /// <summary>
    /// Names the remote interface; the overloads that take interfaceName pass their own name to the
    /// base class.
    /// </summary>
    public override string InterfaceName {
      get { return @"ScaleService"; }
    }

    #region GetScales

    public virtual ScaleData[] GetScales() {
      // Each message taken here is released in the finally block, whether dispatch and reading
      // succeed or throw.
      IMessage localMessage = ___GetMessage();
      try {
        // The steps must run in this order: initialize the header, write the arguments, finalize,
        // dispatch, then read the reply from the same message.
        localMessage.InitializeRequestMessage(ClientChannel, "ScaleLibrary", ActiveInterfaceName, "GetScales");
        localMessage.FinalizeMessage();
        ClientChannel.Dispatch(localMessage);

        // The reply is read back from the same message object under "Result".
        return (ScaleData[])localMessage.Read(@"Result", typeof(ScaleData[]), StreamingFormat.Default);
      }
      finally {
        ___ClearMessage(localMessage);
      }
    }

    #endregion

    #region GetScale

    public virtual ScaleData GetScale(Guid Scale) {
      IMessage localMessage = ___GetMessage();
      try {
        localMessage.InitializeRequestMessage(ClientChannel, "ScaleLibrary", ActiveInterfaceName, "GetScale");
        // Arguments such as "Scale" and "Password" are written by name, and those names must match
        // the parameters of the server's method.
        localMessage.WriteGuid(@"Scale", Scale);
        localMessage.FinalizeMessage();
        ClientChannel.Dispatch(localMessage);

        return (ScaleData)localMessage.Read(@"Result", typeof(ScaleData), StreamingFormat.Default);
      }
      finally {
        ___ClearMessage(localMessage);
      }
    }

    #endregion

    #region ZeroScale

    public virtual bool ZeroScale(Guid Scale, string Password) {
      IMessage localMessage = ___GetMessage();
      try {
        localMessage.InitializeRequestMessage(ClientChannel, "ScaleLibrary", ActiveInterfaceName, "ZeroScale");
        localMessage.WriteGuid(@"Scale", Scale);
        localMessage.WriteAnsiString(@"Password", Password);
        localMessage.FinalizeMessage();
        ClientChannel.Dispatch(localMessage);

        // The server's answer comes back as a boolean under "Result"; the server decides what
        // false means.
        return localMessage.ReadBoolean(@"Result");
      }
      finally {
        ___ClearMessage(localMessage);
      }
    }

    #endregion

    #region Reboot

    public virtual bool Reboot(Guid Scale, string Password) {
      IMessage localMessage = ___GetMessage();
      try {
        localMessage.InitializeRequestMessage(ClientChannel, "ScaleLibrary", ActiveInterfaceName, "Reboot");
        localMessage.WriteGuid(@"Scale", Scale);
        localMessage.WriteAnsiString(@"Password", Password);
        localMessage.FinalizeMessage();
        ClientChannel.Dispatch(localMessage);

        return localMessage.ReadBoolean(@"Result");
      }
      finally {
        ___ClearMessage(localMessage);
      }
    }

    #endregion

    #region Refresh

    /// <summary>
    /// Refresh has no result, so after dispatch nothing is read and the message is only released.
    /// </summary>
    public virtual void Refresh() {
      IMessage localMessage = ___GetMessage();
      try {
        localMessage.InitializeRequestMessage(ClientChannel, "ScaleLibrary", ActiveInterfaceName, "Refresh");
        localMessage.FinalizeMessage();
        ClientChannel.Dispatch(localMessage);

      }
      finally {
        ___ClearMessage(localMessage);
      }
    }
    #endregion

  }
  #endregion
  #region CoScaleService
  /// <summary>
  /// Static factories that return the synchronous proxy behind the IScaleService interface, one for
  /// each way of reaching the server.
  /// </summary>
  public class CoScaleService {
    public static IScaleService Create(IMessage message, IClientChannel clientChannel) {
      return new ScaleService_Proxy(message, clientChannel);
    }

    public static IScaleService Create(IRemoteService remoteService) {
      return new ScaleService_Proxy(remoteService);
    }

    public static IScaleService Create(System.Uri uri) {
      return new ScaleService_Proxy(uri);
    }
    public static IScaleService Create(string url) {
      return new ScaleService_Proxy(url);
    }
  }
  #endregion
  #endregion

  #region Async proxies
  #region ScaleService_AsyncProxy
  /// <summary>
  /// AsyncProxy for ScaleService
  /// </summary>
  public class ScaleService_AsyncProxy : AsyncProxy, IScaleService_Async, IROService_Async, IROService {

    public ScaleService_AsyncProxy(IMessage message, IClientChannel clientChannel) : base(message, clientChannel) { }
    public ScaleService_AsyncProxy(IMessage message, IClientChannel clientChannel, string interfaceName) : base(message, clientChannel, interfaceName) { }
    public ScaleService_AsyncProxy(IRemoteService remoteService) : base(remoteService) { }
    public ScaleService_AsyncProxy(IRemoteService remoteService, string interfaceName) : base(remoteService, interfaceName) { }
    public ScaleService_AsyncProxy(System.Uri uri) : base(uri) { }
    public ScaleService_AsyncProxy(string url) : base(url) { }
    public override string InterfaceName {
      get { return @"ScaleService"; }
    }

    #region GetScales
    /// <summary>
    /// On success the message is not released here; it travels with the returned IAsyncResult and
    /// EndGetScales releases it. It is released here only when setting up or dispatching throws.
    /// </summary>
    public virtual IAsyncResult BeginGetScales(AsyncCallback ___callback, object ___userData) {
      var localMessage = ___GetMessage();
      try {
        localMessage.InitializeRequestMessage(ClientChannel, "ScaleLibrary", ActiveInterfaceName, "GetScales");
        localMessage.FinalizeMessage();
        return ClientChannel.AsyncDispatch(localMessage, ___callback, ___userData);
      }
      catch (Exception) {
        ___ClearMessage(localMessage);
        throw;
      }
    }

    /// <summary>
    /// The IAsyncResult must come from BeginGetScales on a proxy of this kind, because it is cast
    /// to IClientAsyncResult to get the message back. After a successful Begin, End is the only
    /// place that message is released, so each Begin needs one End.
    /// </summary>
    public virtual ScaleData[] EndGetScales(IAsyncResult ___asyncResult) {
      var localMessage = ((IClientAsyncResult)___asyncResult).Message;
      try {
        return (ScaleData[])localMessage.Read(@"Result", typeof(ScaleData[]), StreamingFormat.Default);
      }
      finally {
        ___ClearMessage(localMessage);
      }
    }

    public virtual System.Threading.Tasks.Task<ScaleData[]> GetScalesAsync() {
      // Begin is called at once with no callback or state, and FromAsync calls EndGetScales when
      // the dispatch completes, so the task yields either the reply or the exception End raises.
      return System.Threading.Tasks.Task<ScaleData[]>.Factory.FromAsync(this.BeginGetScales(null, null), this.EndGetScales);
    }

    #endregion

    #region GetScale
    /// <summary>
    /// Follows the same Begin pattern as BeginGetScales, with the scale's Guid written as the only
    /// argument.
    /// </summary>
    public virtual IAsyncResult BeginGetScale(Guid Scale, AsyncCallback ___callback, object ___userData) {
      var localMessage = ___GetMessage();
      try {
        localMessage.InitializeRequestMessage(ClientChannel, "ScaleLibrary", ActiveInterfaceName, "GetScale");
        localMessage.WriteGuid(@"Scale", Scale);
        localMessage.FinalizeMessage();
        return ClientChannel.AsyncDispatch(localMessage, ___callback, ___userData);
      }
      catch (Exception) {
        ___ClearMessage(localMessage);
        throw;
      }
    }

    public virtual ScaleData EndGetScale(IAsyncResult ___asyncResult) {
      var localMessage = ((IClientAsyncResult)___asyncResult).Message;
      try {
        return (ScaleData)localMessage.Read(@"Result", typeof(ScaleData), StreamingFormat.Default);
      }
      finally {
        ___ClearMessage(localMessage);
      }
    }

    public virtual System.Threading.Tasks.Task<ScaleData> GetScaleAsync(Guid Scale) {
      return System.Threading.Tasks.Task<ScaleData>.Factory.FromAsync(this.BeginGetScale(Scale, null, null), this.EndGetScale);
    }

    #endregion

    #region ZeroScale
    public virtual IAsyncResult BeginZeroScale(Guid Scale, string Password, AsyncCallback ___callback, object ___userData) {
      var localMessage = ___GetMessage();
      try {
        localMessage.InitializeRequestMessage(ClientChannel, "ScaleLibrary", ActiveInterfaceName, "ZeroScale");
        localMessage.WriteGuid(@"Scale", Scale);
        localMessage.WriteAnsiString(@"Password", Password);
        localMessage.FinalizeMessage();
        return ClientChannel.AsyncDispatch(localMessage, ___callback, ___userData);
      }
      catch (Exception) {
        ___ClearMessage(localMessage);
        throw;
      }
    }

    /// <summary>
    /// Reads the boolean reply from the message carried by the async result, then releases that
    /// message.
    /// </summary>
    public virtual bool EndZeroScale(IAsyncResult ___asyncResult) {
      var localMessage = ((IClientAsyncResult)___asyncResult).Message;
      try {
        return localMessage.ReadBoolean(@"Result");
      }
      finally {
        ___ClearMessage(localMessage);
      }
    }

    /// <summary>
    /// The Guid and password go straight to BeginZeroScale, so both are written and dispatched
    /// before the task exists.
    /// </summary>
    public virtual System.Threading.Tasks.Task<bool> ZeroScaleAsync(Guid Scale, string Password) {
      return System.Threading.Tasks.Task<bool>.Factory.FromAsync(this.BeginZeroScale(Scale, Password, null, null), this.EndZeroScale);
    }

    #endregion

    #region Reboot
    public virtual IAsyncResult BeginReboot(Guid Scale, string Password, AsyncCallback ___callback, object ___userData) {
      var localMessage = ___GetMessage();
      try {
        localMessage.InitializeRequestMessage(ClientChannel, "ScaleLibrary", ActiveInterfaceName, "Reboot");
        localMessage.WriteGuid(@"Scale", Scale);
        localMessage.WriteAnsiString(@"Password", Password);
        localMessage.FinalizeMessage();
        return ClientChannel.AsyncDispatch(localMessage, ___callback, ___userData);
      }
      catch (Exception) {
        ___ClearMessage(localMessage);
        throw;
      }
    }

    public virtual bool EndReboot(IAsyncResult ___asyncResult) {
      var localMessage = ((IClientAsyncResult)___asyncResult).Message;
      try {
        return localMessage.ReadBoolean(@"Result");
      }
      finally {
        ___ClearMessage(localMessage);
      }
    }

    public virtual System.Threading.Tasks.Task<bool> RebootAsync(Guid Scale, string Password) {
      return System.Threading.Tasks.Task<bool>.Factory.FromAsync(this.BeginReboot(Scale, Password, null, null), this.EndReboot);
    }

    #endregion

    #region Refresh
    public virtual IAsyncResult BeginRefresh(AsyncCallback ___callback, object ___userData) {
      var localMessage = ___GetMessage();
      try {
        localMessage.InitializeRequestMessage(ClientChannel, "ScaleLibrary", ActiveInterfaceName, "Refresh");
        localMessage.FinalizeMessage();
        return ClientChannel.AsyncDispatch(localMessage, ___callback, ___userData);
      }
      catch (Exception) {
        ___ClearMessage(localMessage);
        throw;
      }
    }

    /// <summary>
    /// The try block is empty because Refresh returns nothing; this call still matters because it
    /// releases the message Begin left in use.
    /// </summary>
    public virtual void EndRefresh(IAsyncResult ___asyncResult) {
      var localMessage = ((IClientAsyncResult)___asyncResult).Message;
      try {
      }
      finally {
        ___ClearMessage(localMessage);
      }
    }

    public virtual System.Threading.Tasks.Task RefreshAsync() {
      return System.Threading.Tasks.Task.Factory.FromAsync(this.BeginRefresh(null, null), this.EndRefresh);
    }

    #endregion

  }
  #endregion
  #region CoScaleServiceAsync
  /// <summary>
  /// Factories for the asynchronous proxy, mirroring CoScaleService.
  /// </summary>
  public class CoScaleServiceAsync {
    public static IScaleService_Async Create(IMessage message, IClientChannel clientChannel) {
      return new ScaleService_AsyncProxy(message, clientChannel);
    }

    public static IScaleService_Async Create(IRemoteService remoteService) {
      return new ScaleService_AsyncProxy(remoteService);
    }

    public static IScaleService_Async Create(System.Uri uri) {
      return new ScaleService_AsyncProxy(uri);
    }
    public static IScaleService_Async Create(string url) {
      return new ScaleService_AsyncProxy(url);
    }
  }
  #endregion
  #endregion

  #region Server access
  /// <summary>
  /// Server-access factory for ScaleService and ScaleServiceAsync
  /// </summary>
  public class ServerAccess : IServerAccess {
    /// <summary>
    /// Set once in the constructor and exposed read-only through ServerUrl.
    /// </summary>
    private string _serverUrl;
    private global::RemObjects.SDK.IClientChannel _clientChannel;
    private global::RemObjects.SDK.IMessage _message;
    public string ServerUrl {
      get { return _serverUrl; }
    }

    /// <summary>
    /// The channel and message types are chosen from the URL, so changing _serverUrl here changes
    /// both.
    /// </summary>
    public ServerAccess() {
      _serverUrl = @"http://yourserver.example.com:8099/bin";
      _clientChannel = global::RemObjects.SDK.ClientChannel.ChannelMatchingTargetUri(_serverUrl);
      _message = global::RemObjects.SDK.Message.MessageMatchingTargetUri(_serverUrl);
    }

    #region ScaleService
    /// <summary>
    /// Each read builds a new proxy, but every proxy from this instance shares the same message and
    /// channel objects.
    /// </summary>
    public IScaleService ScaleService {
      get {
        return CoScaleService.Create(_message, _clientChannel);
      }
    }

    public IScaleService_Async ScaleServiceAsync {
      get {
        return CoScaleServiceAsync.Create(_message, _clientChannel);
      }
    }
    #endregion

  }
  #endregion
}
