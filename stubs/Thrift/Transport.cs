// A small stand-in for Apache Thrift's C# library (the old synchronous API), written from
// its callers in this repository and the binary protocol's documented wire format.
// Only the pieces those callers use are here.

using System;
using System.IO;
using System.Net.Sockets;

namespace Thrift.Transport
{
  [Serializable]
  public class TTransportException : TException
  {
    public enum ExceptionType { Unknown, NotOpen, AlreadyOpen, TimedOut, EndOfFile }

    protected ExceptionType type;

    public TTransportException() { }
    public TTransportException(string message) : base(message) { }
    public TTransportException(ExceptionType type) { this.type = type; }
    public TTransportException(ExceptionType type, string message) : base(message) { this.type = type; }

    public ExceptionType Type { get { return type; } }
  }

  public abstract class TTransport : IDisposable
  {
    public abstract bool IsOpen { get; }
    public abstract void Open();
    public abstract void Close();
    public abstract int Read(byte[] buf, int off, int len);
    public abstract void Write(byte[] buf, int off, int len);
    public virtual void Flush() { }

    public void Write(byte[] buf) { Write(buf, 0, buf.Length); }

    /// <summary>Reads exactly len bytes, or throws EndOfFile.</summary>
    public int ReadAll(byte[] buf, int off, int len)
    {
      int got = 0;
      while (got < len)
      {
        int ret = Read(buf, off + got, len - got);
        if (ret <= 0)
          throw new TTransportException(TTransportException.ExceptionType.EndOfFile,
            "Cannot read, remote side has closed");
        got += ret;
      }
      return got;
    }

    public void Dispose() { Close(); }
  }

  /// <summary>TCP client transport; writes are buffered until Flush.</summary>
  public class TSocket : TTransport
  {
    private readonly string host;
    private readonly int port;
    private TcpClient client;
    private Stream inputStream;
    private Stream outputStream;

    public TSocket(string host, int port)
    {
      this.host = host;
      this.port = port;
    }

    public string Host { get { return host; } }
    public int Port { get { return port; } }

    /// <summary>Send/receive timeout in milliseconds; 0 waits forever.</summary>
    public int Timeout { get; set; }

    public override bool IsOpen
    {
      get { return client != null && client.Connected; }
    }

    public override void Open()
    {
      if (IsOpen)
        throw new TTransportException(TTransportException.ExceptionType.AlreadyOpen, "Socket already connected");
      if (string.IsNullOrEmpty(host))
        throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Cannot open null host");
      if (port <= 0)
        throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Cannot open without port");
      Close();
      TcpClient tcp = new TcpClient();
      try
      {
        // Timeout reaches the socket only here, when Open runs, unlike Thrift's TSocket, which
        // hands a newly set Timeout to its socket at once.
        tcp.ReceiveTimeout = tcp.SendTimeout = Timeout;
        tcp.Connect(host, port);
      }
      catch (Exception ex)
      {
        tcp.Close();
        throw new TTransportException(TTransportException.ExceptionType.NotOpen,
          "Cannot connect to " + host + ":" + port + ": " + ex.Message);
      }
      client = tcp;
      NetworkStream stream = tcp.GetStream();
      inputStream = new BufferedStream(stream, 8192);
      // Both streams are buffered, so written bytes wait for Flush, unlike Thrift's TSocket, which
      // writes straight to the network stream and leaves buffering to TBufferedTransport.
      outputStream = new BufferedStream(stream, 8192);
    }

    public override void Close()
    {
      if (client != null)
      {
        client.Close();
        client = null;
      }
      inputStream = null;
      outputStream = null;
    }

    public override int Read(byte[] buf, int off, int len)
    {
      if (inputStream == null)
        throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Socket is not open");
      try
      {
        return inputStream.Read(buf, off, len);
      }
      catch (IOException ex)
      {
        throw new TTransportException(ReasonOf(ex), ex.Message);
      }
    }

    public override void Write(byte[] buf, int off, int len)
    {
      if (outputStream == null)
        throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Socket is not open");
      try
      {
        outputStream.Write(buf, off, len);
      }
      catch (IOException ex)
      {
        throw new TTransportException(ReasonOf(ex), ex.Message);
      }
    }

    public override void Flush()
    {
      if (outputStream == null)
        throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Socket is not open");
      try
      {
        outputStream.Flush();
      }
      catch (IOException ex)
      {
        throw new TTransportException(ReasonOf(ex), ex.Message);
      }
    }

    private static TTransportException.ExceptionType ReasonOf(IOException ex)
    {
      SocketException se = ex.InnerException as SocketException;
      return se != null && se.SocketErrorCode == SocketError.TimedOut
        ? TTransportException.ExceptionType.TimedOut
        : TTransportException.ExceptionType.Unknown;
    }
  }
}
