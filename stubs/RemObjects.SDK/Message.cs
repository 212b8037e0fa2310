// Stand-in for the remote-call SDK's messages: a request or reply envelope with its named values, and the binary message.
using System;
using System.IO;
using System.Text;

namespace RemObjects.SDK {
  public interface IMessage : IDisposable {
    void InitializeRequestMessage(IClientChannel clientChannel, string libraryName, string interfaceName, string messageName);
    void FinalizeMessage();
    void WriteGuid(string name, Guid value);
    void WriteAnsiString(string name, string value);
    object Read(string name, Type type, StreamingFormat format);
    bool ReadBoolean(string name);
    /// <summary>The failure of the call (an error the server raised, or the transport's); every read throws it.</summary>
    Exception Error { get; set; }
    void WriteToStream(Stream stream);
    void ReadFromStream(Stream stream);
    /// <summary>An empty message of the same kind and settings, for one call.</summary>
    IMessage Clone();
    void Clear();
  }

  /// <summary>An error that the server raised while running a call.</summary>
  public class ServerException : Exception {
    public ServerException(string serverExceptionClass, string message) : base(message) { ServerExceptionClass = serverExceptionClass; }
    public string ServerExceptionClass { get; }
  }

  public enum MessageKind : byte { Request = 1, Response = 2, Exception = 3 }

  /// <summary>
  /// A message: its kind, library, interface and method names, and a body of named values written and read in order.
  /// The same class serves the client (request out, reply in) and the server (request in, reply or error out).
  /// </summary>
  public abstract class Message : IMessage {
    MemoryStream body;
    Serializer serializer;

    /// <summary>The message that suits a URL: a binary message for a path ending in /bin.</summary>
    public static IMessage MessageMatchingTargetUri(string url) {
      if (new Uri(url).AbsolutePath.TrimEnd('/').EndsWith("/bin", StringComparison.OrdinalIgnoreCase)) return new BinMessage();
      throw new NotSupportedException("No message type serves the URL " + url + ".");
    }

    /// <summary>The field order for complex values this message writes; a read follows the order the writer used.</summary>
    public bool RecordStrictOrder { get; set; } = true;
    public MessageKind Kind { get; private set; }
    public string LibraryName { get; private set; }
    public string InterfaceName { get; private set; }
    public string MessageName { get; private set; }
    public IClientChannel ClientChannel { get; private set; }
    public Exception Error { get; set; }

    public void InitializeRequestMessage(IClientChannel clientChannel, string libraryName, string interfaceName, string messageName) {
      Start(MessageKind.Request, libraryName, interfaceName, messageName, RecordStrictOrder);
      ClientChannel = clientChannel;
    }

    /// <summary>Server side: starts the reply to a request.</summary>
    public void InitializeResponseMessage(Message request) {
      Start(MessageKind.Response, request.LibraryName, request.InterfaceName, request.MessageName, RecordStrictOrder);
    }

    /// <summary>Server side: makes this message the report of an error; the client's Dispatch or read throws it.</summary>
    public void InitializeExceptionMessage(Exception exception) {
      Start(MessageKind.Exception, LibraryName, InterfaceName, MessageName, RecordStrictOrder);
      serializer.WriteText(exception.GetType().Name, Encoding.UTF8);
      serializer.WriteText(exception.Message, Encoding.UTF8);
    }

    public void FinalizeMessage() {
      if (body == null) throw new InvalidOperationException("The message was not initialized.");
    }

    public void WriteGuid(string name, Guid value) { Writer.WriteGuid(name, value); }
    public void WriteAnsiString(string name, string value) { Writer.WriteAnsiString(name, value); }
    public void WriteBoolean(string name, bool value) { Writer.WriteBoolean(name, value); }
    public void Write(string name, object value, Type type, StreamingFormat format) { Writer.Write(name, value, type, format); }

    public Guid ReadGuid(string name) { return Reader.ReadGuid(name); }
    public string ReadAnsiString(string name) { return Reader.ReadAnsiString(name); }
    public bool ReadBoolean(string name) { return Reader.ReadBoolean(name); }
    public object Read(string name, Type type, StreamingFormat format) { return Reader.Read(name, type, format); }

    public void WriteToStream(Stream stream) {
      FinalizeMessage();
      WriteEnvelope(stream, Kind, serializer.RecordStrictOrder, LibraryName, InterfaceName, MessageName);
      body.WriteTo(stream);
    }

    /// <summary>Takes a whole message from the stream; a server error in it becomes this message's Error.</summary>
    public void ReadFromStream(Stream stream) {
      MemoryStream all = new MemoryStream();
      stream.CopyTo(all);
      all.Position = 0;
      ReadEnvelope(all, out MessageKind kind, out bool strictOrder, out string libraryName, out string interfaceName, out string messageName);
      Start(kind, libraryName, interfaceName, messageName, strictOrder);
      all.CopyTo(body);
      body.Position = 0;
      if (kind == MessageKind.Exception) Error = new ServerException(serializer.ReadText(Encoding.UTF8), serializer.ReadText(Encoding.UTF8));
    }

    public IMessage Clone() {
      Message copy = (Message)MemberwiseClone();
      copy.Clear();
      return copy;
    }

    public void Clear() {
      body = null;
      serializer = null;
      Error = null;
      ClientChannel = null;
      LibraryName = InterfaceName = MessageName = null;
    }

    public void Dispose() { Clear(); }

    /// <summary>Writes the envelope before the body: what kind of message, the field order, and the names of the call.</summary>
    protected abstract void WriteEnvelope(Stream stream, MessageKind kind, bool strictOrder, string libraryName, string interfaceName, string messageName);

    protected abstract void ReadEnvelope(Stream stream, out MessageKind kind, out bool strictOrder, out string libraryName, out string interfaceName, out string messageName);

    void Start(MessageKind kind, string libraryName, string interfaceName, string messageName, bool strictOrder) {
      Kind = kind;
      LibraryName = libraryName;
      InterfaceName = interfaceName;
      MessageName = messageName;
      Error = null;
      body = new MemoryStream();
      serializer = new Serializer(body) { RecordStrictOrder = strictOrder };
    }

    Serializer Writer {
      get {
        if (body == null) throw new InvalidOperationException("The message was not initialized.");
        return serializer;
      }
    }

    Serializer Reader {
      get {
        if (Error != null) throw Error;
        if (body == null) throw new InvalidOperationException("The message holds no reply.");
        return serializer;
      }
    }
  }

  /// <summary>
  /// The binary message. Envelope: the bytes "RBIN", one byte kind (1 request, 2 reply, 3 error), one byte flags (1 = strict
  /// field order), then library, interface and method names (Int32 byte count and UTF-8 bytes each). The body follows: the
  /// values in the order written (see Serializer), or for an error the server's exception class name and its message.
  /// </summary>
  public class BinMessage : Message {
    static readonly byte[] Signature = Encoding.ASCII.GetBytes("RBIN");

    protected override void WriteEnvelope(Stream stream, MessageKind kind, bool strictOrder, string libraryName, string interfaceName, string messageName) {
      stream.Write(Signature, 0, Signature.Length);
      stream.WriteByte((byte)kind);
      stream.WriteByte(strictOrder ? (byte)1 : (byte)0);
      Serializer names = new Serializer(stream);
      names.WriteText(libraryName, Encoding.UTF8);
      names.WriteText(interfaceName, Encoding.UTF8);
      names.WriteText(messageName, Encoding.UTF8);
    }

    protected override void ReadEnvelope(Stream stream, out MessageKind kind, out bool strictOrder, out string libraryName, out string interfaceName, out string messageName) {
      byte[] signature = new byte[Signature.Length];
      if (stream.Read(signature, 0, signature.Length) != signature.Length || Encoding.ASCII.GetString(signature) != "RBIN")
        throw new InvalidDataException("The data is not a binary message.");
      kind = (MessageKind)stream.ReadByte();
      strictOrder = stream.ReadByte() == 1;
      Serializer names = new Serializer(stream);
      libraryName = names.ReadText(Encoding.UTF8);
      interfaceName = names.ReadText(Encoding.UTF8);
      messageName = names.ReadText(Encoding.UTF8);
    }
  }
}
