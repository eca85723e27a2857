/*
 * Carries three optional strings, Branchid, Business and Date, as a Thrift struct with field ids
 * 1, 2 and 3. Each property setter also raises a flag in __isset. Write and ToString emit a field
 * only when its flag is up and its value is not null, so an unset field is left out rather than
 * sent empty. Read assigns through the same setters, so every field decoded from the wire counts
 * as set.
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
  public partial class Header : TBase
  {
    private string _branchid;
    private string _business;
    private string _date;

    public string Branchid
    {
      get
      {
        return _branchid;
      }
      set
      {
        __isset.branchid = true;
        this._branchid = value;
      }
    }

    public string Business
    {
      get
      {
        return _business;
      }
      set
      {
        __isset.business = true;
        this._business = value;
      }
    }

    public string Date
    {
      get
      {
        return _date;
      }
      set
      {
        __isset.date = true;
        this._date = value;
      }
    }


    /// <summary>
    /// Only the setters raise these flags and nothing lowers them, so assigning null leaves a flag
    /// true; only the null checks in Write and ToString then keep that field out.
    /// </summary>
    public Isset __isset;
    [Serializable]
    public struct Isset {
      public bool branchid;
      public bool business;
      public bool date;
    }

    public Header() {
    }

    /// <summary>
    /// Takes fields in whatever order they arrive until the Stop marker. An unknown id, or a known
    /// id carrying a type other than string, is skipped instead of failing. Fields absent from the
    /// input keep their earlier value and flag.
    /// </summary>
    public void Read (TProtocol iprot)
    {
      // The finally hands the nesting level back even when decoding throws, so a failed read does
      // not leave the protocol's depth counter raised.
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
              if (field.Type == TType.String) {
                Branchid = iprot.ReadString();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.String) {
                Business = iprot.ReadString();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 3:
              if (field.Type == TType.String) {
                Date = iprot.ReadString();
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

    /// <summary>
    /// Fields go out in id order, each as a type-and-id header followed by the string, with one
    /// TField value refilled for each.
    /// </summary>
    public void Write(TProtocol oprot) {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("Header");
        oprot.WriteStructBegin(struc);
        TField field = new TField();
        if (Branchid != null && __isset.branchid) {
          field.Name = "branchid";
          field.Type = TType.String;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(Branchid);
          oprot.WriteFieldEnd();
        }
        if (Business != null && __isset.business) {
          field.Name = "business";
          field.Type = TType.String;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(Business);
          oprot.WriteFieldEnd();
        }
        if (Date != null && __isset.date) {
          field.Name = "date";
          field.Type = TType.String;
          field.ID = 3;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(Date);
          oprot.WriteFieldEnd();
        }
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// For example, with Branchid "B1" and Business "x" set the result is "Header(Branchid: B1,
    /// Business: x)", and with nothing set it is "Header()".
    /// </summary>
    public override string ToString() {
      StringBuilder __sb = new StringBuilder("Header(");
      bool __first = true;
      if (Branchid != null && __isset.branchid) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Branchid: ");
        __sb.Append(Branchid);
      }
      if (Business != null && __isset.business) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Business: ");
        __sb.Append(Business);
      }
      if (Date != null && __isset.date) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Date: ");
        __sb.Append(Date);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
