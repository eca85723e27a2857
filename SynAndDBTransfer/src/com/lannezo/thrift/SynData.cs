/*
 * Holds a table of strings: Keys names the columns and Values holds one list per row. It travels
 * as a Thrift struct with a list of strings under id 1 and a list of lists of strings under id 2.
 * The setters raise flags in __isset, and Write and ToString leave out any list that is unset or
 * null. Read fills fresh lists through the setters. Nothing here checks that a row has as many
 * entries as Keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;

namespace com.lannezo.thrift
{
  [Serializable]
  public partial class SynData : TBase
  {
    private List<string> _keys;
    private List<List<string>> _values;

    public List<string> Keys
    {
      get
      {
        return _keys;
      }
      set
      {
        __isset.keys = true;
        this._keys = value;
      }
    }

    public List<List<string>> Values
    {
      get
      {
        return _values;
      }
      set
      {
        __isset.values = true;
        this._values = value;
      }
    }


    public Isset __isset;
    [Serializable]
    public struct Isset {
      public bool keys;
      public bool values;
    }

    public SynData() {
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
              if (field.Type == TType.List) {
                {
                  // A new list is built each time field 1 is read, so a repeated field replaces
                  // the earlier keys instead of adding to them; the loop takes exactly the count
                  // given in the list header.
                  Keys = new List<string>();
                  TList _list0 = iprot.ReadListBegin();
                  for( int _i1 = 0; _i1 < _list0.Count; ++_i1)
                  {
                    string _elem2;
                    _elem2 = iprot.ReadString();
                    Keys.Add(_elem2);
                  }
                  iprot.ReadListEnd();
                }
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.List) {
                {
                  Values = new List<List<string>>();
                  // Each row carries its own list header and count, so rows may differ in length.
                  // For example, [["A1","x"],["A2"]] reads an outer count of 2, then inner counts
                  // of 2 and 1.
                  TList _list3 = iprot.ReadListBegin();
                  for( int _i4 = 0; _i4 < _list3.Count; ++_i4)
                  {
                    List<string> _elem5;
                    {
                      _elem5 = new List<string>();
                      TList _list6 = iprot.ReadListBegin();
                      for( int _i7 = 0; _i7 < _list6.Count; ++_i7)
                      {
                        string _elem8;
                        _elem8 = iprot.ReadString();
                        _elem5.Add(_elem8);
                      }
                      iprot.ReadListEnd();
                    }
                    Values.Add(_elem5);
                  }
                  iprot.ReadListEnd();
                }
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
        TStruct struc = new TStruct("SynData");
        oprot.WriteStructBegin(struc);
        TField field = new TField();
        // A null list is left out even when its flag is set, so the receiver sees no field 1 at
        // all rather than an empty list.
        if (Keys != null && __isset.keys) {
          field.Name = "keys";
          field.Type = TType.List;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          {
            // The header gives the element type and Keys.Count ahead of the items, and that count
            // is how a reader knows how many strings to take.
            oprot.WriteListBegin(new TList(TType.String, Keys.Count));
            foreach (string _iter9 in Keys)
            {
              oprot.WriteString(_iter9);
            }
            oprot.WriteListEnd();
          }
          oprot.WriteFieldEnd();
        }
        if (Values != null && __isset.values) {
          field.Name = "values";
          field.Type = TType.List;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          {
            // The outer header declares List elements and the row count; each row then writes its
            // own String header with its own count.
            oprot.WriteListBegin(new TList(TType.List, Values.Count));
            foreach (List<string> _iter10 in Values)
            {
              {
                oprot.WriteListBegin(new TList(TType.String, _iter10.Count));
                foreach (string _iter11 in _iter10)
                {
                  oprot.WriteString(_iter11);
                }
                oprot.WriteListEnd();
              }
            }
            oprot.WriteListEnd();
          }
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

    public override string ToString() {
      StringBuilder __sb = new StringBuilder("SynData(");
      bool __first = true;
      if (Keys != null && __isset.keys) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Keys: ");
        // Appending a List calls List.ToString, which gives the list's type name, not its items.
        __sb.Append(Keys);
      }
      if (Values != null && __isset.values) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Values: ");
        __sb.Append(Values);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
