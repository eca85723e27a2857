using System;
using System.Collections.Generic;
using com.lannezo.thrift;
using Thrift;
using Thrift.Protocol;
using Thrift.Transport;

namespace SynAndDBTransfer.Common
{
    /// <summary>
    /// Connection to the cloud's Thrift service (CloudService) at the address and port from
    /// IpAddressOrPort.ini. One instance is shared by several threads, so every member takes
    /// the same lock and two calls never interleave their frames on the socket.
    /// </summary>
    public class Transport
    {
        private readonly object syncRoot = new object();
        private TSocket socket;
        private CloudService.Client client;

        /// <summary>
        /// Connects to the cloud. Does nothing when already connected.
        /// </summary>
        public void Open()
        {
            lock (syncRoot)
            {
                if (socket != null && socket.IsOpen)
                {
                    return;
                }
                CloseConnection();
                TSocket newSocket = new TSocket(CommonMethods.IPAddress, CommonMethods.Port);
                newSocket.Open();
                socket = newSocket;
                client = new CloudService.Client(new TBinaryProtocol(newSocket));
            }
        }

        /// <summary>
        /// Disconnects. Safe to call when already closed.
        /// </summary>
        public void Close()
        {
            lock (syncRoot)
            {
                CloseConnection();
            }
        }

        public void heartBeat(string branchid, string time)
        {
            Call(c => { c.heartBeat(branchid, time); return 0; });
        }

        public string CloudServertime()
        {
            return Call(c => c.CloudServertime());
        }

        public List<string> getbusinessDateByBranch(string branchid)
        {
            return Call(c => c.getbusinessDateByBranch(branchid));
        }

        public int synBigData(Header header, SynData data)
        {
            return Call(c => c.synBigData(header, data));
        }

        public int synCuData(Header header, SynData data)
        {
            return Call(c => c.synCuData(header, data));
        }

        public int synDData(Header header, List<string> ids)
        {
            return Call(c => c.synDData(header, ids));
        }

        public void submitFile(Header header, string fileName, long fileSize, FileBlock block)
        {
            Call(c => { c.submitFile(header, fileName, fileSize, block); return 0; });
        }

        private T Call<T>(Func<CloudService.Client, T> call)
        {
            lock (syncRoot)
            {
                if (client == null)
                {
                    throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Transport is not open");
                }
                try
                {
                    return call(client);
                }
                catch (TApplicationException)
                {
                    throw; // a whole reply was read, the connection is still usable
                }
                catch (TimedOutException)
                {
                    throw;
                }
                catch
                {
                    // Half a message may be left on the socket: drop the connection so the
                    // next Open reconnects instead of reading garbage.
                    CloseConnection();
                    throw;
                }
            }
        }

        private void CloseConnection()
        {
            if (socket != null)
            {
                socket.Close();
            }
            socket = null;
            client = null;
        }
    }
}
