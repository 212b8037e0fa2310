// Stand-in for the remote-call SDK's serializer: the binary encoding of named values.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using RemObjects.SDK.Types;

namespace RemObjects.SDK {
  /// <summary>
  /// Writes and reads named values on a stream, in the order they come. Each value is its name (UTF-8) followed by its data:
  /// Guid as 16 bytes, Boolean as one byte, a string as an Int32 byte count (-1 for null) and its bytes (Latin-1 for
  /// AnsiString, UTF-8 otherwise), an array as an Int32 count (-1 for null) and its elements without names, a complex value
  /// as one byte (0 for null, 1 otherwise) and the fields its WriteComplex writes. Reading checks each name, so a value read
  /// out of order fails instead of giving a wrong result.
  /// </summary>
  public class Serializer {
    static readonly Encoding Ansi = Encoding.GetEncoding(28591);
    readonly BinaryReader reader;
    readonly BinaryWriter writer;

    public Serializer(Stream stream) {
      if (stream.CanRead) reader = new BinaryReader(stream, Encoding.UTF8, true);
      if (stream.CanWrite) writer = new BinaryWriter(stream, Encoding.UTF8, true);
    }

    /// <summary>True: complex types stream their fields in declaration order; false: in alphabetical order.</summary>
    public bool RecordStrictOrder { get; set; }

    public Guid ReadGuid(string name) { return (Guid)Read(name, typeof(Guid), StreamingFormat.Default); }
    public string ReadAnsiString(string name) { return (string)Read(name, typeof(string), StreamingFormat.AnsiString); }
    public bool ReadBoolean(string name) { return (bool)Read(name, typeof(bool), StreamingFormat.Default); }

    public void WriteGuid(string name, Guid value) { Write(name, value, typeof(Guid), StreamingFormat.Default); }
    public void WriteAnsiString(string name, string value) { Write(name, value, typeof(string), StreamingFormat.AnsiString); }
    public void WriteBoolean(string name, bool value) { Write(name, value, typeof(bool), StreamingFormat.Default); }

    public object Read(string name, Type type, StreamingFormat format) {
      string found = ReadText(Encoding.UTF8);
      if (found != name) throw new InvalidDataException(string.Format("Expected the value '{0}' but found '{1}'.", name, found));
      return ReadValue(type, format);
    }

    public void Write(string name, object value, Type type, StreamingFormat format) {
      WriteText(name, Encoding.UTF8);
      WriteValue(value, type, format);
    }

    object ReadValue(Type type, StreamingFormat format) {
      if (type == typeof(Guid)) return new Guid(reader.ReadBytes(16));
      if (type == typeof(bool)) return reader.ReadByte() != 0;
      if (type == typeof(string)) return ReadText(format == StreamingFormat.AnsiString ? Ansi : Encoding.UTF8);
      if (type.IsArray) {
        int count = reader.ReadInt32();
        if (count < 0) return null;
        Array array = Array.CreateInstance(type.GetElementType(), count);
        for (int i = 0; i < count; i++) array.SetValue(ReadValue(type.GetElementType(), format), i);
        return array;
      }
      if (typeof(ComplexType).IsAssignableFrom(type)) {
        if (reader.ReadByte() == 0) return null;
        RemotableAttribute remotable = type.GetCustomAttribute<RemotableAttribute>();
        object instance = remotable?.ActivatorClass != null
          ? ((ITypeActivator)Activator.CreateInstance(remotable.ActivatorClass)).CreateInstance()
          : Activator.CreateInstance(type);
        ((ComplexType)instance).ReadComplex(this);
        return instance;
      }
      throw new NotSupportedException("The type " + type + " cannot be streamed.");
    }

    void WriteValue(object value, Type type, StreamingFormat format) {
      if (type == typeof(Guid)) writer.Write(((Guid)value).ToByteArray());
      else if (type == typeof(bool)) writer.Write((bool)value ? (byte)1 : (byte)0);
      else if (type == typeof(string)) WriteText((string)value, format == StreamingFormat.AnsiString ? Ansi : Encoding.UTF8);
      else if (type.IsArray) {
        Array array = (Array)value;
        writer.Write(array == null ? -1 : array.Length);
        if (array != null) foreach (object item in array) WriteValue(item, type.GetElementType(), format);
      } else if (typeof(ComplexType).IsAssignableFrom(type)) {
        writer.Write(value == null ? (byte)0 : (byte)1);
        ((ComplexType)value)?.WriteComplex(this);
      } else throw new NotSupportedException("The type " + type + " cannot be streamed.");
    }

    internal string ReadText(Encoding encoding) {
      int length = reader.ReadInt32();
      if (length < 0) return null;
      byte[] bytes = reader.ReadBytes(length);
      if (bytes.Length < length) throw new EndOfStreamException();
      return encoding.GetString(bytes);
    }

    internal void WriteText(string value, Encoding encoding) {
      if (value == null) { writer.Write(-1); return; }
      byte[] bytes = encoding.GetBytes(value);
      writer.Write(bytes.Length);
      writer.Write(bytes);
    }
  }
}
