// A small stand-in for Apache Thrift's C# library (the old synchronous API), written from
// its callers in this repository and the binary protocol's documented wire format.
// Only the pieces those callers use are here.

using System;
using System.Collections.Generic;
using Thrift.Protocol;

namespace Thrift
{
  [Serializable]
  public class TException : Exception
  {
    public TException() { }
    public TException(string message) : base(message) { }
  }

  /// <summary>Error reported by the other side in an Exception message.</summary>
  [Serializable]
  public class TApplicationException : TException
  {
    public enum ExceptionType
    {
      Unknown, UnknownMethod, InvalidMessageType, WrongMethodName,
      BadSequenceID, MissingResult, InternalError, ProtocolError
    }

    protected ExceptionType type;

    public TApplicationException() { }
    public TApplicationException(ExceptionType type) { this.type = type; }
    public TApplicationException(ExceptionType type, string message) : base(message) { this.type = type; }

    public ExceptionType Type { get { return type; } }

    /// <summary>Reads the struct that follows an Exception message header.</summary>
    public static TApplicationException Read(TProtocol iprot)
    {
      string message = null;
      ExceptionType type = ExceptionType.Unknown;
      iprot.ReadStructBegin();
      while (true)
      {
        TField field = iprot.ReadFieldBegin();
        if (field.Type == TType.Stop)
          break;
        if (field.ID == 1 && field.Type == TType.String)
          message = iprot.ReadString();
        else if (field.ID == 2 && field.Type == TType.I32)
          type = (ExceptionType)iprot.ReadI32();
        else
          TProtocolUtil.Skip(iprot, field.Type);
        iprot.ReadFieldEnd();
      }
      iprot.ReadStructEnd();
      return new TApplicationException(type, message);
    }
  }

  public interface TBase
  {
    void Read(TProtocol iprot);
    void Write(TProtocol oprot);
  }
}

namespace Thrift.Collections
{
  public class THashSet<T> : HashSet<T>
  {
  }
}
