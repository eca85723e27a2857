/*
 * Describes a Thrift struct with no fields. Write sends only the struct's begin, a stop marker and
 * its end. Read skips every field it meets until Stop, so whatever fields a peer includes are
 * consumed and dropped without error. ToString always gives "ResultSet()".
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
  public partial class ResultSet : TBase
  {

    public ResultSet() {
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
            // Every id lands here, and Skip reads past the whole value, nested structs and lists
            // included.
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
        TStruct struc = new TStruct("ResultSet");
        oprot.WriteStructBegin(struc);
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    public override string ToString() {
      StringBuilder __sb = new StringBuilder("ResultSet(");
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
