// Stand-in for the remote-call SDK's proxy bases: the message and channel a generated proxy calls through.
using System;

namespace RemObjects.SDK {
  /// <summary>Holds the channel and a message whose empty copy each call takes (___GetMessage) and clears (___ClearMessage).</summary>
  public abstract class Proxy {
    readonly IMessage message;
    readonly string interfaceName;

    protected Proxy(IMessage message, IClientChannel clientChannel) : this(message, clientChannel, null) { }

    protected Proxy(IMessage message, IClientChannel clientChannel, string interfaceName) {
      this.message = message ?? throw new ArgumentNullException(nameof(message));
      ClientChannel = clientChannel ?? throw new ArgumentNullException(nameof(clientChannel));
      this.interfaceName = interfaceName;
    }

    protected Proxy(IRemoteService remoteService) : this(remoteService, null) { }

    protected Proxy(IRemoteService remoteService, string interfaceName) : this(remoteService.Message, remoteService.ClientChannel, interfaceName) { }

    protected Proxy(Uri uri) : this(uri.AbsoluteUri) { }

    protected Proxy(string url) : this(Message.MessageMatchingTargetUri(url), RemObjects.SDK.ClientChannel.ChannelMatchingTargetUri(url)) { }

    public abstract string InterfaceName { get; }

    /// <summary>The interface name sent with each call: the one given to the constructor, else InterfaceName.</summary>
    public string ActiveInterfaceName {
      get { return interfaceName ?? InterfaceName; }
    }

    public IClientChannel ClientChannel { get; }

    protected IMessage ___GetMessage() {
      return message.Clone();
    }

    protected void ___ClearMessage(IMessage callMessage) {
      callMessage.Clear();
    }
  }

  public abstract class AsyncProxy : Proxy {
    protected AsyncProxy(IMessage message, IClientChannel clientChannel) : base(message, clientChannel) { }
    protected AsyncProxy(IMessage message, IClientChannel clientChannel, string interfaceName) : base(message, clientChannel, interfaceName) { }
    protected AsyncProxy(IRemoteService remoteService) : base(remoteService) { }
    protected AsyncProxy(IRemoteService remoteService, string interfaceName) : base(remoteService, interfaceName) { }
    protected AsyncProxy(Uri uri) : base(uri) { }
    protected AsyncProxy(string url) : base(url) { }
  }
}
