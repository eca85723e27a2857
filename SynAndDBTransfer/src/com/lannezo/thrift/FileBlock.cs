/*
 * Thrift struct for one piece of a file, holding the raw bytes, a long position and an int size;
 * CloudService.submitFile sends it as field 4. Each property setter also raises a matching __isset
 * flag. Write sends only fields whose flag is set, and content only when it is also non-null. So
 * an assigned 0 is still sent, while a value that was never assigned is not. Read fills fields by
 * id and wire type and skips everything else, so unknown or mistyped fields are passed over
 * instead of failing. ToString follows the same rules for which fields it prints.
 */
using System;
using System.Text;
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;

namespace com.lannezo.thrift
{
  [Serializable]
  public partial class FileBlock : TBase
  {
    /// <summary>
    /// Assign values through the properties, not these fields; otherwise the flags stay false and
    /// Write treats the value as unset.
    /// </summary>
    private byte[] _content;
    private long _offset;
    private int _length;

    public byte[] Content
    {
      get
      {
        return _content;
      }
      set
      {
        __isset.content = true;
        this._content = value;
      }
    }

    public long Offset
    {
      get
      {
        return _offset;
      }
      set
      {
        __isset.offset = true;
        this._offset = value;
      }
    }

    public int Length
    {
      get
      {
        return _length;
      }
      set
      {
        __isset.length = true;
        this._length = value;
      }
    }


    /// <summary>
    /// Public and mutable: clearing a flag hides its field from Write and ToString without changing
    /// the stored value.
    /// </summary>
    public Isset __isset;
    [Serializable]
    public struct Isset {
      public bool content;
      public bool offset;
      public bool length;
    }

    public FileBlock() {
    }

    public void Read (TProtocol iprot)
    {
      iprot.IncrementRecursionDepth();
      try
      {
        TField field;
        iprot.ReadStructBegin();
        while (true)
        {
          field = iprot.ReadFieldBegin();
          if (field.Type == TType.Stop) { 
            break;
          }
          switch (field.ID)
          {
            case 1:
              // Thrift binary data travels with the String wire type, so content is checked
              // against TType.String and read with ReadBinary.
              if (field.Type == TType.String) {
                Content = iprot.ReadBinary();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.I64) {
                Offset = iprot.ReadI64();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 3:
              if (field.Type == TType.I32) {
                Length = iprot.ReadI32();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            default: 
              TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }
      finally
      {
        iprot.DecrementRecursionDepth();
      }
    }

    public void Write(TProtocol oprot) {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("FileBlock");
        oprot.WriteStructBegin(struc);
        // One TField instance is reused for every field; its name, type and id are all reassigned
        // before each WriteFieldBegin.
        TField field = new TField();
        // A null Content is skipped even when its flag is set, for example after Content = null.
        if (Content != null && __isset.content) {
          field.Name = "content";
          field.Type = TType.String;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          oprot.WriteBinary(Content);
          oprot.WriteFieldEnd();
        }
        if (__isset.offset) {
          field.Name = "offset";
          field.Type = TType.I64;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          oprot.WriteI64(Offset);
          oprot.WriteFieldEnd();
        }
        if (__isset.length) {
          field.Name = "length";
          field.Type = TType.I32;
          field.ID = 3;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32(Length);
          oprot.WriteFieldEnd();
        }
        // The stop marker ends the struct; a reader loops over fields until it sees this marker.
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    public override string ToString() {
      StringBuilder __sb = new StringBuilder("FileBlock(");
      bool __first = true;
      if (Content != null && __isset.content) {
        // __first puts a comma only between printed fields, for example FileBlock(Offset: 0,
        // Length: 512) when Content was never set.
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Content: ");
        __sb.Append(Content);
      }
      if (__isset.offset) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Offset: ");
        __sb.Append(Offset);
      }
      if (__isset.length) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Length: ");
        __sb.Append(Length);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
