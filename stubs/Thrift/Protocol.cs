// A small stand-in for Apache Thrift's C# library (the old synchronous API), written from
// its callers in this repository and the binary protocol's documented wire format.
// Only the pieces those callers use are here.

using System;
using System.Text;
using Thrift.Transport;

namespace Thrift.Protocol
{
  public enum TType : byte
  {
    Stop = 0, Void = 1, Bool = 2, Byte = 3, Double = 4, I16 = 6, I32 = 8, I64 = 10,
    String = 11, Struct = 12, Map = 13, Set = 14, List = 15
  }

  public enum TMessageType
  {
    Call = 1, Reply = 2, Exception = 3, Oneway = 4
  }

  public struct TStruct
  {
    public TStruct(string name) : this() { Name = name; }
    public string Name { get; set; }
  }

  public struct TField
  {
    public TField(string name, TType type, short id) : this() { Name = name; Type = type; ID = id; }
    public string Name { get; set; }
    public TType Type { get; set; }
    public short ID { get; set; }
  }

  public struct TList
  {
    public TList(TType elementType, int count) : this() { ElementType = elementType; Count = count; }
    public TType ElementType { get; set; }
    public int Count { get; set; }
  }

  public struct TMap
  {
    public TMap(TType keyType, TType valueType, int count) : this() { KeyType = keyType; ValueType = valueType; Count = count; }
    public TType KeyType { get; set; }
    public TType ValueType { get; set; }
    public int Count { get; set; }
  }

  public struct TMessage
  {
    public TMessage(string name, TMessageType type, int seqid) : this() { Name = name; Type = type; SeqID = seqid; }
    public string Name { get; set; }
    public TMessageType Type { get; set; }
    public int SeqID { get; set; }
  }

  [Serializable]
  public class TProtocolException : TException
  {
    /// <summary>
    /// Exceptions in this stub carry only a message, unlike Thrift's TProtocolException, which also
    /// takes a type code such as depth limit, bad version or negative size.
    /// </summary>
    public TProtocolException(string message) : base(message) { }
  }

  public abstract class TProtocol : IDisposable
  {
    public const int DefaultRecursionDepth = 64;
    private int recursionDepth;

    protected TProtocol(TTransport trans)
    {
      Transport = trans;
      RecursionLimit = DefaultRecursionDepth;
    }

    public TTransport Transport { get; private set; }
    public int RecursionLimit { get; set; }

    public void IncrementRecursionDepth()
    {
      if (recursionDepth >= RecursionLimit)
        throw new TProtocolException("Depth limit exceeded");
      ++recursionDepth;
    }

    public void DecrementRecursionDepth()
    {
      --recursionDepth;
    }

    public void Dispose()
    {
      Transport.Close();
    }

    public abstract void WriteMessageBegin(TMessage message);
    public virtual void WriteMessageEnd() { }
    public virtual void WriteStructBegin(TStruct struc) { }
    public virtual void WriteStructEnd() { }
    public abstract void WriteFieldBegin(TField field);
    public virtual void WriteFieldEnd() { }
    public abstract void WriteFieldStop();
    public abstract void WriteListBegin(TList list);
    public virtual void WriteListEnd() { }
    public abstract void WriteBool(bool b);
    public abstract void WriteByte(sbyte b);
    public abstract void WriteI16(short i16);
    public abstract void WriteI32(int i32);
    public abstract void WriteI64(long i64);
    public abstract void WriteDouble(double d);
    public abstract void WriteBinary(byte[] b);
    public virtual void WriteString(string s) { WriteBinary(Encoding.UTF8.GetBytes(s)); }

    public abstract TMessage ReadMessageBegin();
    public virtual void ReadMessageEnd() { }
    public virtual TStruct ReadStructBegin() { return new TStruct(); }
    public virtual void ReadStructEnd() { }
    public abstract TField ReadFieldBegin();
    public virtual void ReadFieldEnd() { }
    public abstract TList ReadListBegin();
    public virtual void ReadListEnd() { }
    /// <summary>
    /// ReadSetBegin gives a TList here and reads a set's header like a list's, unlike Thrift, whose
    /// ReadSetBegin returns a TSet.
    /// </summary>
    public abstract TList ReadSetBegin();
    public virtual void ReadSetEnd() { }
    public abstract TMap ReadMapBegin();
    public virtual void ReadMapEnd() { }
    public abstract bool ReadBool();
    public abstract sbyte ReadByte();
    public abstract short ReadI16();
    public abstract int ReadI32();
    public abstract long ReadI64();
    public abstract double ReadDouble();
    public abstract byte[] ReadBinary();
    public virtual string ReadString() { return Encoding.UTF8.GetString(ReadBinary()); }
  }

  /// <summary>
  /// Binary protocol: big-endian integers, i32-length-prefixed strings, fields as
  /// type byte + i16 id, a 0 byte ends a struct. Strict messages start with 0x8001 | type.
  /// </summary>
  public class TBinaryProtocol : TProtocol
  {
    private const uint Version1 = 0x80010000;
    private const uint VersionMask = 0xffff0000;
    private readonly bool strictRead;
    private readonly bool strictWrite;
    private readonly byte[] buf = new byte[8];

    public TBinaryProtocol(TTransport trans) : this(trans, false, true) { }

    public TBinaryProtocol(TTransport trans, bool strictRead, bool strictWrite) : base(trans)
    {
      this.strictRead = strictRead;
      this.strictWrite = strictWrite;
    }

    public override void WriteMessageBegin(TMessage message)
    {
      if (strictWrite)
      {
        WriteI32((int)(Version1 | (uint)message.Type));
        WriteString(message.Name);
      }
      else
      {
        WriteString(message.Name);
        WriteByte((sbyte)message.Type);
      }
      WriteI32(message.SeqID);
    }

    public override void WriteFieldBegin(TField field)
    {
      WriteByte((sbyte)field.Type);
      WriteI16(field.ID);
    }

    public override void WriteFieldStop() { WriteByte((sbyte)TType.Stop); }

    public override void WriteListBegin(TList list)
    {
      WriteByte((sbyte)list.ElementType);
      WriteI32(list.Count);
    }

    public override void WriteBool(bool b) { WriteByte(b ? (sbyte)1 : (sbyte)0); }

    public override void WriteByte(sbyte b)
    {
      buf[0] = (byte)b;
      Transport.Write(buf, 0, 1);
    }

    public override void WriteI16(short i16) { WriteBigEndian(i16, 2); }
    public override void WriteI32(int i32) { WriteBigEndian(i32, 4); }
    public override void WriteI64(long i64) { WriteBigEndian(i64, 8); }
    public override void WriteDouble(double d) { WriteI64(BitConverter.DoubleToInt64Bits(d)); }

    public override void WriteBinary(byte[] b)
    {
      WriteI32(b.Length);
      Transport.Write(b, 0, b.Length);
    }

    private void WriteBigEndian(long value, int size)
    {
      for (int i = size - 1; i >= 0; --i, value >>= 8)
        buf[i] = (byte)value;
      Transport.Write(buf, 0, size);
    }

    public override TMessage ReadMessageBegin()
    {
      TMessage message = new TMessage();
      int size = ReadI32();
      if (size < 0)
      {
        if (((uint)size & VersionMask) != Version1)
          throw new TProtocolException("Bad version in ReadMessageBegin: " + size);
        message.Type = (TMessageType)(size & 0xff);
        message.Name = ReadString();
      }
      else
      {
        if (strictRead)
          throw new TProtocolException("Missing version in ReadMessageBegin, old client?");
        message.Name = Encoding.UTF8.GetString(ReadBytes(size));
        message.Type = (TMessageType)ReadByte();
      }
      message.SeqID = ReadI32();
      return message;
    }

    public override TField ReadFieldBegin()
    {
      TField field = new TField();
      field.Type = (TType)ReadByte();
      if (field.Type != TType.Stop)
        field.ID = ReadI16();
      return field;
    }

    public override TList ReadListBegin()
    {
      TType elementType = (TType)ReadByte();
      return new TList(elementType, ReadSize());
    }

    public override TList ReadSetBegin() { return ReadListBegin(); }

    public override TMap ReadMapBegin()
    {
      TType keyType = (TType)ReadByte();
      TType valueType = (TType)ReadByte();
      return new TMap(keyType, valueType, ReadSize());
    }

    public override bool ReadBool() { return ReadByte() == 1; }
    public override sbyte ReadByte() { return (sbyte)ReadBigEndian(1); }
    public override short ReadI16() { return (short)ReadBigEndian(2); }
    public override int ReadI32() { return (int)ReadBigEndian(4); }
    public override long ReadI64() { return ReadBigEndian(8); }
    public override double ReadDouble() { return BitConverter.Int64BitsToDouble(ReadI64()); }
    public override byte[] ReadBinary() { return ReadBytes(ReadSize()); }

    private int ReadSize()
    {
      int size = ReadI32();
      if (size < 0)
        throw new TProtocolException("Negative size: " + size);
      return size;
    }

    private byte[] ReadBytes(int size)
    {
      byte[] bytes = new byte[size];
      Transport.ReadAll(bytes, 0, size);
      return bytes;
    }

    private long ReadBigEndian(int size)
    {
      Transport.ReadAll(buf, 0, size);
      long value = 0;
      for (int i = 0; i < size; ++i)
        value = (value << 8) | buf[i];
      return value;
    }
  }

  public static class TProtocolUtil
  {
    /// <summary>Reads past one value of the given type.</summary>
    public static void Skip(TProtocol prot, TType type)
    {
      prot.IncrementRecursionDepth();
      try
      {
        switch (type)
        {
          case TType.Bool: prot.ReadBool(); break;
          case TType.Byte: prot.ReadByte(); break;
          case TType.I16: prot.ReadI16(); break;
          case TType.I32: prot.ReadI32(); break;
          case TType.I64: prot.ReadI64(); break;
          case TType.Double: prot.ReadDouble(); break;
          case TType.String: prot.ReadBinary(); break;
          case TType.Struct:
            prot.ReadStructBegin();
            while (true)
            {
              TField field = prot.ReadFieldBegin();
              if (field.Type == TType.Stop)
                break;
              Skip(prot, field.Type);
              prot.ReadFieldEnd();
            }
            prot.ReadStructEnd();
            break;
          case TType.Map:
            TMap map = prot.ReadMapBegin();
            for (int i = 0; i < map.Count; i++)
            {
              Skip(prot, map.KeyType);
              Skip(prot, map.ValueType);
            }
            prot.ReadMapEnd();
            break;
          case TType.Set:
          case TType.List:
            TList list = type == TType.Set ? prot.ReadSetBegin() : prot.ReadListBegin();
            for (int i = 0; i < list.Count; i++)
              Skip(prot, list.ElementType);
            if (type == TType.Set) prot.ReadSetEnd(); else prot.ReadListEnd();
            break;
          default:
            throw new TProtocolException("Cannot skip unknown type " + (int)type);
        }
      }
      finally
      {
        prot.DecrementRecursionDepth();
      }
    }
  }
}
