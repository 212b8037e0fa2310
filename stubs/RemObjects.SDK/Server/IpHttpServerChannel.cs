// Stand-in for the remote-call SDK's HTTP server channel: takes binary messages posted to /bin and answers each.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace RemObjects.SDK.Server {
  /// <summary>
  /// Listens on http://host:port/ and answers POSTs to /bin, one at a time: the request becomes a BinMessage, the handler
  /// reads its values and writes the reply into the second message (started as the response); an exception the handler
  /// throws goes back as an error message. Other paths get 404.
  /// </summary>
  public class IpHttpServerChannel : IDisposable {
    readonly HttpListener listener = new HttpListener();
    readonly Action<Message, Message> handler;
    Thread thread;

    public IpHttpServerChannel(string host, int port, Action<Message, Message> handler) {
      this.handler = handler;
      listener.Prefixes.Add(string.Format("http://{0}:{1}/", host, port));
    }

    public bool RecordStrictOrder { get; set; } = true;

    public void Open() {
      listener.Start();
      thread = new Thread(Serve) { IsBackground = true, Name = "IpHttpServerChannel" };
      thread.Start();
    }

    public void Close() {
      if (listener.IsListening) listener.Stop();
      listener.Close();
    }

    public void Dispose() { Close(); }

    void Serve() {
      while (true) {
        HttpListenerContext context;
        try {
          context = listener.GetContext();
        } catch (Exception) {
          return; // the listener was closed
        }
        try {
          Answer(context);
        } catch (Exception) {
          context.Response.Abort();
        }
      }
    }

    void Answer(HttpListenerContext context) {
      HttpListenerResponse response = context.Response;
      if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath.TrimEnd('/') != "/bin") {
        response.StatusCode = 404;
        response.Close();
        return;
      }
      BinMessage request = new BinMessage();
      BinMessage reply = new BinMessage { RecordStrictOrder = RecordStrictOrder };
      try {
        request.ReadFromStream(context.Request.InputStream);
        reply.InitializeResponseMessage(request);
        handler(request, reply);
      } catch (Exception exception) {
        reply.InitializeResponseMessage(request);
        reply.InitializeExceptionMessage(exception);
      }
      MemoryStream bytes = new MemoryStream();
      reply.WriteToStream(bytes);
      response.ContentType = "application/octet-stream";
      response.ContentLength64 = bytes.Length;
      response.OutputStream.Write(bytes.GetBuffer(), 0, (int)bytes.Length);
      response.Close();
    }
  }
}
