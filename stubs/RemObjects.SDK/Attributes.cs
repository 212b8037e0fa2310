// Stand-in for the remote-call SDK's service markers, streaming formats and wire attributes.
using System;

namespace RemObjects.SDK {
  /// <summary>How a value travels on the wire; strings stream as UTF-8 by default and as Latin-1 bytes with AnsiString.</summary>
  public enum StreamingFormat { Default, AnsiString }

  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
  public sealed class StreamAsAttribute : Attribute {
    public StreamAsAttribute(StreamingFormat format) { Format = format; }
    public StreamingFormat Format { get; }
  }

  /// <summary>Names the activator that creates empty instances of a complex type for the serializer to fill.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class RemotableAttribute : Attribute {
    public Type ActivatorClass { get; set; }
  }

  public interface ITypeActivator {
    object CreateInstance();
  }

  [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
  public sealed class ServiceContractAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class MethodResultAttribute : Attribute {
    public MethodResultAttribute(string ns, string name) { Namespace = ns; Name = name; }
    public string Namespace { get; }
    public string Name { get; }
  }

  public interface IROService { }

  public interface IROService_Async { }

  /// <summary>A configured remote service: the message and channel that proxies made from it use.</summary>
  public interface IRemoteService {
    IMessage Message { get; }
    IClientChannel ClientChannel { get; }
  }
}
