/*
 * Client side of a Thrift RPC service with seven calls: pushing data sets, deleting by id,
 * heartbeats, file blocks, and reading the cloud server's time and a branch's business dates. Each
 * public call sends a Call message through SendCall, numbered by an increasing seqid_. It then
 * blocks in ReceiveReply until a reply with that number arrives, so calls on one Client must not
 * interleave. The private args classes only write their fields, and the result classes only read
 * field 0, the return value, and field 1, a TimedOutException. The recv_ methods turn those into a
 * return value, a thrown Te or a MissingResult error.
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
  public partial class CloudService {
    /// <summary>
    /// Operations the cloud service offers; Client carries out each one as a blocking send followed
    /// by a receive.
    /// </summary>
    public interface Iface {
      int synBigData(Header header, SynData data);
      int synCuData(Header header, SynData data);
      int synDData(Header header, List<string> ids);
      void heartBeat(string branchid, string time);
      string CloudServertime();
      List<string> getbusinessDateByBranch(string branchid);
      void submitFile(Header header, string fileName, long fileSize, FileBlock block);
    }

    public class Client : IDisposable, Iface {
      /// <summary>
      /// The same protocol object serves both reading and writing.
      /// </summary>
      public Client(TProtocol prot) : this(prot, prot)
      {
      }

      public Client(TProtocol iprot, TProtocol oprot)
      {
        iprot_ = iprot;
        oprot_ = oprot;
      }

      protected TProtocol iprot_;
      protected TProtocol oprot_;
      /// <summary>
      /// Sequence number of the last Call sent. ReceiveReply requires the reply to carry this same
      /// value; it starts at 0, so the first call sends 1.
      /// </summary>
      protected int seqid_;

      public TProtocol InputProtocol
      {
        get { return iprot_; }
      }
      public TProtocol OutputProtocol
      {
        get { return oprot_; }
      }


      #region " IDisposable Support "
      private bool _IsDisposed;

      // IDisposable
      public void Dispose()
      {
        Dispose(true);
      }
      

      /// <summary>
      /// The first call disposes both protocols; later calls do nothing because _IsDisposed is
      /// already set. The protocols are cast to IDisposable, so they must implement it.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
        if (!_IsDisposed)
        {
          if (disposing)
          {
            if (iprot_ != null)
            {
              ((IDisposable)iprot_).Dispose();
            }
            if (oprot_ != null)
            {
              ((IDisposable)oprot_).Dispose();
            }
          }
        }
        _IsDisposed = true;
      }
      #endregion


      // Shared by the send_ methods: one Call message carrying the args struct.
      private void SendCall(string name, TBase args)
      {
        // The pre-increment bumps seqid_ before the message is written, and ReceiveReply compares
        // against that same value. Flush pushes out the buffered bytes, so the server has the
        // whole call before the client starts waiting.
        oprot_.WriteMessageBegin(new TMessage(name, TMessageType.Call, ++seqid_));
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        oprot_.Transport.Flush();
      }

      // Shared by the recv_ methods: reads the reply into result, or throws the
      // TApplicationException the server sent.
      private void ReceiveReply(string name, TBase result)
      {
        TMessage msg = iprot_.ReadMessageBegin();
        // An Exception message carries no result struct; its body is read as a
        // TApplicationException and rethrown to the caller.
        if (msg.Type == TMessageType.Exception) {
          TApplicationException x = TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        // A reply for another call or another sequence number still has to be consumed, so its
        // struct is skipped before throwing. When both the number and the name differ, the
        // sequence error is the one reported.
        if (msg.SeqID != seqid_ || msg.Name != name) {
          TProtocolUtil.Skip(iprot_, TType.Struct);
          iprot_.ReadMessageEnd();
          if (msg.SeqID != seqid_)
            throw new TApplicationException(TApplicationException.ExceptionType.BadSequenceID, name + " failed: out of sequence response");
          throw new TApplicationException(TApplicationException.ExceptionType.WrongMethodName, name + " failed: wrong method name " + msg.Name);
        }
        // Fills the result's fields and __isset flags; the calling recv_ method decides what they
        // mean.
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
      }

      private static TApplicationException MissingResult(string name)
      {
        // Raised when a non-void reply sets neither success nor te, for example when the reply
        // struct holds only unknown fields.
        return new TApplicationException(TApplicationException.ExceptionType.MissingResult, name + " failed: unknown result");
      }


      public int synBigData(Header header, SynData data)
      {
        // Blocks until the reply arrives, then returns the server's int or throws the
        // TimedOutException it sent.
        send_synBigData(header, data);
        return recv_synBigData();
      }

      public void send_synBigData(Header header, SynData data)
      {
        SendCall("synBigData", new synData_args { Header = header, Data = data });
      }

      public int recv_synBigData()
      {
        i32_result result = new i32_result();
        ReceiveReply("synBigData", result);
        // Success is checked before te. If neither flag is set, the reply counts as having no
        // result.
        if (result.__isset.success) {
          return result.Success;
        }
        if (result.__isset.te) {
          throw result.Te;
        }
        throw MissingResult("synBigData");
      }


      public int synCuData(Header header, SynData data)
      {
        send_synCuData(header, data);
        return recv_synCuData();
      }

      public void send_synCuData(Header header, SynData data)
      {
        // synCuData shares its args struct with synBigData; only the method name in the message
        // differs.
        SendCall("synCuData", new synData_args { Header = header, Data = data });
      }

      public int recv_synCuData()
      {
        i32_result result = new i32_result();
        ReceiveReply("synCuData", result);
        if (result.__isset.success) {
          return result.Success;
        }
        if (result.__isset.te) {
          throw result.Te;
        }
        throw MissingResult("synCuData");
      }


      public int synDData(Header header, List<string> ids)
      {
        send_synDData(header, ids);
        return recv_synDData();
      }

      public void send_synDData(Header header, List<string> ids)
      {
        // Ids go out as a Thrift list of strings in field 2; a null list leaves the field out.
        SendCall("synDData", new synDData_args { Header = header, Ids = ids });
      }

      public int recv_synDData()
      {
        i32_result result = new i32_result();
        ReceiveReply("synDData", result);
        if (result.__isset.success) {
          return result.Success;
        }
        if (result.__isset.te) {
          throw result.Te;
        }
        throw MissingResult("synDData");
      }


      public void heartBeat(string branchid, string time)
      {
        send_heartBeat(branchid, time);
        recv_heartBeat();
      }

      public void send_heartBeat(string branchid, string time)
      {
        SendCall("heartBeat", new heartBeat_args { Branchid = branchid, Time = time });
      }

      public void recv_heartBeat()
      {
        // A void call still waits for the reply so that a TimedOutException thrown on the server
        // reaches the caller; void_result never keeps field 0.
        void_result result = new void_result();
        ReceiveReply("heartBeat", result);
        if (result.__isset.te) {
          throw result.Te;
        }
        return;
      }


      public string CloudServertime()
      {
        send_CloudServertime();
        return recv_CloudServertime();
      }

      public void send_CloudServertime()
      {
        // The args struct is empty, so the message body holds only a stop field.
        SendCall("CloudServertime", new CloudServertime_args());
      }

      public string recv_CloudServertime()
      {
        string_result result = new string_result();
        ReceiveReply("CloudServertime", result);
        if (result.__isset.success) {
          return result.Success;
        }
        if (result.__isset.te) {
          throw result.Te;
        }
        throw MissingResult("CloudServertime");
      }


      public List<string> getbusinessDateByBranch(string branchid)
      {
        send_getbusinessDateByBranch(branchid);
        return recv_getbusinessDateByBranch();
      }

      public void send_getbusinessDateByBranch(string branchid)
      {
        SendCall("getbusinessDateByBranch", new getbusinessDateByBranch_args { Branchid = branchid });
      }

      public List<string> recv_getbusinessDateByBranch()
      {
        list_result result = new list_result();
        ReceiveReply("getbusinessDateByBranch", result);
        if (result.__isset.success) {
          // The list is returned as read; an empty list on the wire gives an empty list, not null.
          return result.Success;
        }
        if (result.__isset.te) {
          throw result.Te;
        }
        throw MissingResult("getbusinessDateByBranch");
      }


      public void submitFile(Header header, string fileName, long fileSize, FileBlock block)
      {
        send_submitFile(header, fileName, fileSize, block);
        recv_submitFile();
      }

      public void send_submitFile(Header header, string fileName, long fileSize, FileBlock block)
      {
        // fileSize is always written, because a long cannot be null; the header, name and block
        // are left out when null.
        SendCall("submitFile", new submitFile_args { Header = header, FileName = fileName, FileSize = fileSize, Block = block });
      }

      public void recv_submitFile()
      {
        void_result result = new void_result();
        ReceiveReply("submitFile", result);
        if (result.__isset.te) {
          throw result.Te;
        }
        return;
      }

    }


    // Argument structs. The client only ever writes them.
    private abstract class args_base : TBase
    {
      public void Read(TProtocol iprot)
      {
        // Only the server needs to read args, so reading one on the client throws.
        throw new NotSupportedException("client-side args are write-only");
      }

      public void Write(TProtocol oprot)
      {
        // The recursion depth is raised around every nested struct; finally keeps the count right
        // even when a write throws.
        oprot.IncrementRecursionDepth();
        try
        {
          // The struct name is the concrete args class name, such as synDData_args.
          oprot.WriteStructBegin(new TStruct(GetType().Name));
          WriteFields(oprot);
          oprot.WriteFieldStop();
          oprot.WriteStructEnd();
        }
        finally
        {
          oprot.DecrementRecursionDepth();
        }
      }

      protected abstract void WriteFields(TProtocol oprot);

      /// <summary>
      /// A null struct or string argument is left out entirely rather than written as an empty
      /// value, so the server sees that field as unset.
      /// </summary>
      protected static void WriteStruct(TProtocol oprot, string name, short id, TBase value)
      {
        if (value != null) {
          oprot.WriteFieldBegin(new TField(name, TType.Struct, id));
          value.Write(oprot);
          oprot.WriteFieldEnd();
        }
      }

      protected static void WriteString(TProtocol oprot, string name, short id, string value)
      {
        if (value != null) {
          oprot.WriteFieldBegin(new TField(name, TType.String, id));
          oprot.WriteString(value);
          oprot.WriteFieldEnd();
        }
      }
    }

    private class synData_args : args_base
    {
      public Header Header;
      public SynData Data;

      protected override void WriteFields(TProtocol oprot)
      {
        WriteStruct(oprot, "header", 1, Header);
        WriteStruct(oprot, "data", 2, Data);
      }
    }

    private class synDData_args : args_base
    {
      public Header Header;
      public List<string> Ids;

      protected override void WriteFields(TProtocol oprot)
      {
        WriteStruct(oprot, "header", 1, Header);
        if (Ids != null) {
          oprot.WriteFieldBegin(new TField("ids", TType.List, 2));
          {
            // The count is written before the elements, so Ids must not change while it is being
            // written.
            oprot.WriteListBegin(new TList(TType.String, Ids.Count));
            foreach (string _iter0 in Ids)
            {
              oprot.WriteString(_iter0);
            }
            oprot.WriteListEnd();
          }
          oprot.WriteFieldEnd();
        }
      }
    }

    private class heartBeat_args : args_base
    {
      public string Branchid;
      public string Time;

      protected override void WriteFields(TProtocol oprot)
      {
        WriteString(oprot, "branchid", 1, Branchid);
        WriteString(oprot, "time", 2, Time);
      }
    }

    private class CloudServertime_args : args_base
    {
      protected override void WriteFields(TProtocol oprot)
      {
      }
    }

    private class getbusinessDateByBranch_args : args_base
    {
      public string Branchid;

      protected override void WriteFields(TProtocol oprot)
      {
        WriteString(oprot, "branchid", 1, Branchid);
      }
    }

    private class submitFile_args : args_base
    {
      public Header Header;
      public string FileName;
      public long FileSize;
      public FileBlock Block;

      protected override void WriteFields(TProtocol oprot)
      {
        WriteStruct(oprot, "header", 1, Header);
        WriteString(oprot, "fileName", 2, FileName);
        oprot.WriteFieldBegin(new TField("fileSize", TType.I64, 3));
        oprot.WriteI64(FileSize);
        oprot.WriteFieldEnd();
        WriteStruct(oprot, "block", 4, Block);
      }
    }


    // Result structs: field 0 success (absent for void methods), field 1 te.
    // The client only ever reads them.
    private abstract class result_base : TBase
    {
      /// <summary>
      /// Filled from field 1 when the server reports a timeout.
      /// </summary>
      public TimedOutException Te;

      /// <summary>
      /// Set only by Read; these flags tell a default value such as 0 or null apart from a value
      /// that was actually received.
      /// </summary>
      public Isset __isset;
      public struct Isset {
        public bool success;
        public bool te;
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
            // Field 0 is the return value and field 1 the declared exception; any other id is
            // skipped, so unknown fields do not break the read.
            switch (field.ID)
            {
              case 0:
                // A field 0 with an unexpected wire type, and any field 0 for a void method, is
                // skipped so the stream stays aligned.
                if (!ReadSuccess(iprot, field.Type)) {
                  TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 1:
                if (field.Type == TType.Struct) {
                  Te = new TimedOutException();
                  Te.Read(iprot);
                  __isset.te = true;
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

      public void Write(TProtocol oprot)
      {
        // Only the server writes results, so writing one on the client throws.
        throw new NotSupportedException("client-side results are read-only");
      }

      // Reads field 0 if it has the expected type; returns false to have it skipped.
      protected abstract bool ReadSuccess(TProtocol iprot, TType type);
    }

    private class void_result : result_base
    {
      protected override bool ReadSuccess(TProtocol iprot, TType type)
      {
        // Void methods have no return value, so field 0 is always skipped.
        return false;
      }
    }

    private class i32_result : result_base
    {
      public int Success;

      protected override bool ReadSuccess(TProtocol iprot, TType type)
      {
        // Example: if field 0 arrives as I32 7, Success becomes 7 and __isset.success is set. If
        // field 0 arrives as a string, it is skipped and success stays false, which leads to te or
        // MissingResult.
        if (type != TType.I32) {
          return false;
        }
        Success = iprot.ReadI32();
        __isset.success = true;
        return true;
      }
    }

    private class string_result : result_base
    {
      public string Success;

      protected override bool ReadSuccess(TProtocol iprot, TType type)
      {
        if (type != TType.String) {
          return false;
        }
        Success = iprot.ReadString();
        __isset.success = true;
        return true;
      }
    }

    private class list_result : result_base
    {
      public List<string> Success;

      protected override bool ReadSuccess(TProtocol iprot, TType type)
      {
        if (type != TType.List) {
          return false;
        }
        {
          // Each read builds a new list; the element count comes from the list header, and every
          // element is read as a string.
          Success = new List<string>();
          TList _list0 = iprot.ReadListBegin();
          for( int _i1 = 0; _i1 < _list0.Count; ++_i1)
          {
            string _elem2;
            _elem2 = iprot.ReadString();
            Success.Add(_elem2);
          }
          iprot.ReadListEnd();
        }
        __isset.success = true;
        return true;
      }
    }

  }
}
