// Stand-in for the remote-call SDK's client channels: sending a message and taking in the reply, the HTTP channel.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace RemObjects.SDK {
  public interface IClientChannel : IDisposable {
    /// <summary>Sends the request in the message and puts the reply into the same message; a server error is thrown.</summary>
    void Dispatch(IMessage message);
    /// <summary>Sends in the background; the result's Message holds the reply once complete, then the callback runs.</summary>
    IAsyncResult AsyncDispatch(IMessage message, AsyncCallback callback, object userData);
  }

  public interface IClientAsyncResult : IAsyncResult {
    IMessage Message { get; }
  }

  public abstract class ClientChannel : IClientChannel {
    /// <summary>The channel that suits a URL: the HTTP channel for http URLs.</summary>
    public static IClientChannel ChannelMatchingTargetUri(string url) {
      if (new Uri(url).Scheme == Uri.UriSchemeHttp) return new IpHttpClientChannel { TargetUrl = url };
      throw new NotSupportedException("No client channel serves the URL " + url + ".");
    }

    /// <summary>Sends the request bytes and returns the reply bytes.</summary>
    protected abstract byte[] Transmit(byte[] request);

    public void Dispatch(IMessage message) {
      byte[] reply = Transmit(ToBytes(message));
      message.ReadFromStream(new MemoryStream(reply));
      if (message.Error != null) throw message.Error;
    }

    public IAsyncResult AsyncDispatch(IMessage message, AsyncCallback callback, object userData) {
      byte[] request = ToBytes(message);
      ClientAsyncResult result = new ClientAsyncResult(message, userData);
      ThreadPool.QueueUserWorkItem(delegate {
        try {
          message.ReadFromStream(new MemoryStream(Transmit(request)));
        } catch (Exception exception) {
          message.Error = exception;
        }
        result.Complete();
        callback?.Invoke(result);
      });
      return result;
    }

    public virtual void Dispose() { }

    static byte[] ToBytes(IMessage message) {
      MemoryStream stream = new MemoryStream();
      message.WriteToStream(stream);
      return stream.ToArray();
    }

    class ClientAsyncResult : IClientAsyncResult {
      readonly IMessage message;
      readonly ManualResetEvent done = new ManualResetEvent(false);

      public ClientAsyncResult(IMessage message, object userData) {
        this.message = message;
        AsyncState = userData;
      }

      /// <summary>Waits for the reply, so an End call made early still reads it.</summary>
      public IMessage Message {
        get { done.WaitOne(); return message; }
      }
      public object AsyncState { get; }
      public WaitHandle AsyncWaitHandle { get { return done; } }
      public bool CompletedSynchronously { get { return false; } }
      public bool IsCompleted { get; private set; }

      public void Complete() {
        IsCompleted = true;
        done.Set();
      }
    }
  }

  /// <summary>Posts each message to TargetUrl over HTTP and reads the reply from the response body.</summary>
  public class IpHttpClientChannel : ClientChannel {
    public string TargetUrl { get; set; }

    protected override byte[] Transmit(byte[] request) {
      Uri target = new Uri(TargetUrl);
      HttpWebRequest web = (HttpWebRequest)WebRequest.Create(target);
      web.Method = "POST";
      web.Proxy = null;
      web.ContentType = "application/octet-stream";
      web.ContentLength = request.Length;
      using (Stream requestStream = web.GetRequestStream()) requestStream.Write(request, 0, request.Length);
      using (WebResponse response = web.GetResponse())
      using (Stream responseStream = response.GetResponseStream()) {
        MemoryStream reply = new MemoryStream();
        responseStream.CopyTo(reply);
        return reply.ToArray();
      }
    }
  }
}
