/*
 * A Thrift exception type that carries no fields. Read skips every incoming field until the Stop
 * marker, and Write sends an empty struct. Each method raises the protocol's recursion depth and
 * lowers it again in a finally, so the count stays balanced even when reading or writing throws.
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
  public class TimedOutException : TException, TBase
  {
    public TimedOutException() {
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
            default: 
              // Unknown field ids are skipped by type, so a sender that adds fields can still be
              // read.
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
        TStruct struc = new TStruct("TimedOutException");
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
      StringBuilder __sb = new StringBuilder("TimedOutException(");
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
