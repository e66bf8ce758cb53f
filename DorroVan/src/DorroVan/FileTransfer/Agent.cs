/*
 * Runs two local file servers for devices: an anonymous FTP server rooted at a folder, and a
 * read-only TFTP server. FTP is delegated to FubarDev.FtpServer through a dependency-injection
 * container whose provider, host and server are kept in static fields, so only one instance exists
 * at a time. TFTP uses a listener thread that receives each request on the well-known port and
 * hands it to the thread pool. The request is answered from a fresh socket and streamed block by
 * block, with each block resent until acknowledged. A shared counter of active transfers and the
 * FTP connection statistics let callers see whether a device is still downloading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FubarDev.FtpServer;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using SelroVia;

namespace DorroVan.FileTransfer
{
    /// <summary>
    /// The two local servers the devices fetch their firmware from: an anonymous, store-rooted FTP
    /// server (FubarDev.FtpServer) and a small read-only TFTP server (RFC 1350, octet mode, with the
    /// RFC 2348 blksize option).
    /// </summary>
    public static class Agent
    {
        /// <summary>
        /// Owns the FTP host and server; disposing it in StopFtpServer releases them.
        /// </summary>
        private static ServiceProvider m_ftpServices;
        private static IFtpServerHost m_ftpHost;
        private static IFtpServer m_ftpServer;

        /// <summary>
        /// Non-null while the TFTP server runs; StopTftpServer clears it and closes it to end the
        /// listener.
        /// </summary>
        private static UdpClient m_tftpSocket;
        private static Thread m_tftpThread;
        private static string m_tftpRoot;
        private static bool m_tftpVerbose;
        /// <summary>
        /// Counts transfers under way, changed only with Interlocked and read with Volatile.Read,
        /// because pool threads update it concurrently.
        /// </summary>
        private static int m_tftpTransfers = 0;

        /// <summary>
        /// True while a device is connected to the FTP server.
        /// </summary>
        public static bool FtpTransferInProgress
        {
            get
            {
                try
                {
                    // Any error while reading the statistics, for example during shutdown, is
                    // reported as no transfer rather than thrown to the caller.
                    return m_ftpServer != null && m_ftpServer.Statistics.ActiveConnections > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool TftpTransferInProgress
        {
            get { return Volatile.Read(ref m_tftpTransfers) > 0; }
        }

        #region FTP
        public static void StartFtpServer(int port, string root)
        {
            // A running server is stopped first, so calling this twice rebinds cleanly instead of
            // leaving two hosts.
            StopFtpServer();

            ServiceCollection services = new ServiceCollection();
            services.Configure<DotNetFileSystemOptions>(opt => opt.RootPath = root);
            services.Configure<FtpServerOptions>(opt =>
            {
                // IPv4 only: "*" also binds IPv6, which clashes with the IPv4 socket on Linux.
                opt.ServerAddress = IPAddress.Any.ToString();
                opt.Port = port;
            });
            services.AddFtpServer(builder => builder.UseDotNetFileSystem().EnableAnonymousAuthentication());

            m_ftpServices = services.BuildServiceProvider();
            m_ftpHost = m_ftpServices.GetRequiredService<IFtpServerHost>();
            m_ftpServer = m_ftpServices.GetRequiredService<IFtpServer>();
            // The call blocks until the host has started, so the server is listening when this
            // method returns.
            m_ftpHost.StartAsync(CancellationToken.None).Wait();
            Utils.LogN("FTP server started on port " + port + " [" + root + "]");
        }

        public static void StopFtpServer()
        {
            if (m_ftpHost == null)
            {
                return;
            }

            try
            {
                // Waits at most 5 seconds for the host to stop, then disposes the container
                // anyway.
                m_ftpHost.StopAsync(CancellationToken.None).Wait(5000);
                m_ftpServices.Dispose();
                Utils.LogN("FTP server stopped");
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }
            finally
            {
                // The fields are cleared even after a failure, so a later start begins from
                // scratch and FtpTransferInProgress reports false.
                m_ftpHost = null;
                m_ftpServer = null;
                m_ftpServices = null;
            }
        }
        #endregion

        #region TFTP
        private const ushort OP_RRQ = 1;
        private const ushort OP_WRQ = 2;
        private const ushort OP_DATA = 3;
        private const ushort OP_ACK = 4;
        private const ushort OP_ERROR = 5;
        private const ushort OP_OACK = 6;

        private const int DefaultBlockSize = 512;
        /// <summary>
        /// RFC 2348 allows block sizes from 8 to 65464; requested sizes are clamped to this range.
        /// </summary>
        private const int MaxBlockSize = 65464;
        private const int AckTimeoutMs = 2000;
        /// <summary>
        /// With a 2-second wait and 5 sends, a silent client is dropped after about 10 seconds per
        /// packet.
        /// </summary>
        private const int MaxRetries = 5;

        /// <summary>
        /// Serves the files of root to read requests; with verbose every transfer is logged block by
        /// block. Write requests are refused.
        /// </summary>
        public static void StartTftpServer(int port, string root, bool verbose)
        {
            StopTftpServer();

            // The root is made absolute once, so file paths built per request do not depend on the
            // current directory.
            m_tftpRoot = Path.GetFullPath(root);
            m_tftpVerbose = verbose;
            m_tftpSocket = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            // A background thread does not keep the process alive on exit.
            m_tftpThread = new Thread(TftpListenLoop) { IsBackground = true, Name = "TFTP server" };
            // The socket is passed as thread state, so after a restart each listener keeps using
            // its own socket.
            m_tftpThread.Start(m_tftpSocket);
            Utils.LogN("TFTP server started on port " + port + " [" + root + "]");
        }

        public static void StopTftpServer()
        {
            // The field is cleared before closing, so a second call, or a concurrent one, finds
            // null and does nothing.
            UdpClient socket = m_tftpSocket;
            m_tftpSocket = null;
            if (socket != null)
            {
                // Closing makes the blocked Receive in TftpListenLoop throw, which ends the
                // thread; Join waits up to 2 seconds for that.
                socket.Close();
                m_tftpThread?.Join(2000);
                m_tftpThread = null;
                Utils.LogN("TFTP server stopped");
            }
        }

        private static void TftpListenLoop(object state)
        {
            UdpClient socket = (UdpClient)state;
            while (true)
            {
                // A new endpoint each pass means each queued work item captures its own client
                // address.
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] request;
                try
                {
                    request = socket.Receive(ref remote);
                }
                catch
                {
                    // The socket was closed by StopTftpServer.
                    return;
                }

                IPEndPoint client = remote;
                // Requests are served in parallel, so a slow transfer does not block new requests
                // on the listening port.
                ThreadPool.QueueUserWorkItem(_ => ServeTftpRequest(request, client));
            }
        }

        private static void ServeTftpRequest(byte[] request, IPEndPoint client)
        {
            // Each transfer gets its own socket (its own port), as RFC 1350 asks.
            using (UdpClient transfer = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                // Receive on this socket throws SocketException after 2 seconds; SendAndWaitAck
                // treats that as the moment to resend.
                transfer.Client.ReceiveTimeout = AckTimeoutMs;
                try
                {
                    // The opcode is big-endian in the first two bytes; a packet shorter than 2
                    // bytes gives 0 and is refused as illegal below.
                    ushort opcode = (ushort)(request.Length >= 2 ? (request[0] << 8) | request[1] : 0);
                    // Fields after the opcode are zero-terminated: file name, mode, then option
                    // name and value pairs.
                    List<string> fields = SplitZeroStrings(request, 2);
                    if (opcode == OP_WRQ)
                    {
                        // Error code 2 refuses any upload.
                        SendTftpError(transfer, client, 2, "Access violation");
                        return;
                    }
                    if (opcode != OP_RRQ || fields.Count < 2)
                    {
                        SendTftpError(transfer, client, 4, "Illegal TFTP operation");
                        return;
                    }
                    // Mode is compared ignoring case, so "OCTET" is accepted while "netascii" gets
                    // error code 0.
                    if (!fields[1].Equals("octet", StringComparison.OrdinalIgnoreCase))
                    {
                        SendTftpError(transfer, client, 0, "Only octet mode is supported");
                        return;
                    }

                    // Only a plain file name inside the store is served.
                    string fileName = Path.GetFileName(fields[0].Replace('\\', '/'));
                    string path = Path.Combine(m_tftpRoot, fileName);
                    if (string.IsNullOrEmpty(fileName) || !File.Exists(path))
                    {
                        SendTftpError(transfer, client, 1, "File not found");
                        return;
                    }

                    int blockSize = DefaultBlockSize;
                    // Options are read in name and value pairs; unknown names and values that are
                    // not numbers are skipped, and a later blksize overrides an earlier one.
                    for (int i = 2; i + 1 < fields.Count; i += 2)
                    {
                        if (fields[i].Equals("blksize", StringComparison.OrdinalIgnoreCase) && int.TryParse(fields[i + 1], out int size))
                        {
                            // For example, 1428 stays 1428, 100000 becomes 65464, and 4 becomes 8.
                            blockSize = Math.Max(8, Math.Min(MaxBlockSize, size));
                        }
                    }

                    // The decrement sits in finally, so the count returns to zero even if the
                    // transfer throws.
                    Interlocked.Increment(ref m_tftpTransfers);
                    try
                    {
                        // An OACK is sent only when the size differs from 512, so a request for
                        // exactly 512 gets data straight away.
                        SendTftpFile(transfer, client, path, blockSize, blockSize != DefaultBlockSize);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref m_tftpTransfers);
                    }
                }
                catch (Exception e)
                {
                    // Failures are logged and the per-transfer socket is still disposed by the
                    // using block.
                    Utils.LogException(e);
                }
            }
        }

        private static void SendTftpFile(UdpClient transfer, IPEndPoint client, string path, int blockSize, bool optionAck)
        {
            Utils.LogV("TFTP: sending '" + Path.GetFileName(path) + "' to " + client);

            if (optionAck)
            {
                // Length -1 leaves out the number field, so the packet is opcode 6 followed by
                // "blksize", a zero, the size digits and a zero; the client confirms with ACK 0.
                byte[] oack = BuildPacket(OP_OACK, 0, Encoding.ASCII.GetBytes("blksize\0" + blockSize + "\0"), 0, -1);
                if (!SendAndWaitAck(transfer, client, oack, 0))
                {
                    return;
                }
            }

            using (FileStream file = File.OpenRead(path))
            {
                byte[] buffer = new byte[blockSize];
                // Blocks are numbered from 1, as the first DATA packet carries block 1.
                ushort block = 0;
                int read;
                do
                {
                    // ReadBlock fills the buffer unless the file ends, so a short read here means
                    // end of file.
                    read = ReadBlock(file, buffer);
                    block++;
                    // For example, a 1024-byte file with blockSize 512 goes out as block 1 of 512
                    // bytes, block 2 of 512 bytes, and block 3 of 0 bytes, which ends the
                    // transfer.
                    byte[] data = BuildPacket(OP_DATA, block, buffer, 0, read);
                    // A transfer that gets no acknowledgement, or gets an ERROR, is given up and
                    // the file is closed.
                    if (!SendAndWaitAck(transfer, client, data, block))
                    {
                        Utils.LogN("TFTP: transfer of '" + Path.GetFileName(path) + "' to " + client + " aborted at block " + block);
                        return;
                    }
                    if (m_tftpVerbose)
                    {
                        Utils.LogV("TFTP: block " + block + " acknowledged by " + client);
                    }
                }
                // A block shorter than blockSize (possibly empty) ends the transfer.
                while (read == blockSize);
            }

            Utils.LogV("TFTP: '" + Path.GetFileName(path) + "' sent to " + client);
        }

        private static bool SendAndWaitAck(UdpClient transfer, IPEndPoint client, byte[] packet, ushort block)
        {
            // The same packet is sent again on each retry, so a lost DATA or lost ACK is covered
            // by resending.
            for (int retry = 0; retry < MaxRetries; retry++)
            {
                transfer.Send(packet, packet.Length, client);
                DateTime deadline = DateTime.Now.AddMilliseconds(AckTimeoutMs);
                while (DateTime.Now < deadline)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] answer;
                    try
                    {
                        // This throws after the 2-second receive timeout, which leaves the inner
                        // loop and triggers a resend.
                        answer = transfer.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        break;
                    }

                    // Packets from any other peer are ignored.
                    if (!from.Equals(client) || answer.Length < 4)
                    {
                        continue;
                    }

                    ushort opcode = (ushort)((answer[0] << 8) | answer[1]);
                    ushort number = (ushort)((answer[2] << 8) | answer[3]);
                    // Any ERROR from the client aborts the transfer at once, without retrying.
                    if (opcode == OP_ERROR)
                    {
                        return false;
                    }
                    // An ACK for another number, such as a late duplicate of the previous block,
                    // is ignored and waiting goes on until the deadline.
                    if (opcode == OP_ACK && number == block)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static int ReadBlock(Stream stream, byte[] buffer)
        {
            int total = 0;
            int n;
            // Stream.Read may return fewer bytes than asked, so reading loops until the buffer is
            // full or the stream returns 0; this keeps "short block means end" valid.
            while (total < buffer.Length && (n = stream.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += n;
            }
            return total;
        }

        /// <summary>
        /// opcode, then the 16-bit number (left out when length is -1: the payload follows the
        /// opcode directly), then length bytes of payload.
        /// </summary>
        private static byte[] BuildPacket(ushort opcode, ushort number, byte[] payload, int offset, int length)
        {
            bool withNumber = length >= 0;
            // With length -1, the whole payload is copied; otherwise exactly length bytes from
            // offset are copied.
            int size = withNumber ? length : payload.Length;
            // For example, DATA block 3 with 100 bytes gives 2 + 2 + 100 = 104 bytes.
            byte[] packet = new byte[2 + (withNumber ? 2 : 0) + size];
            packet[0] = (byte)(opcode >> 8);
            packet[1] = (byte)opcode;
            int pos = 2;
            if (withNumber)
            {
                // Numbers are written big-endian, high byte first, as TFTP requires.
                packet[2] = (byte)(number >> 8);
                packet[3] = (byte)number;
                pos = 4;
            }
            Buffer.BlockCopy(payload, offset, packet, pos, size);
            return packet;
        }

        private static void SendTftpError(UdpClient transfer, IPEndPoint client, ushort code, string message)
        {
            byte[] text = Encoding.ASCII.GetBytes(message + "\0");
            // The number field carries the error code, followed by the zero-terminated message.
            byte[] packet = BuildPacket(OP_ERROR, code, text, 0, text.Length);
            // Sent once, with no wait for a reply, since TFTP does not acknowledge errors.
            transfer.Send(packet, packet.Length, client);
            Utils.LogV("TFTP: error " + code + " (" + message + ") to " + client);
        }

        private static List<string> SplitZeroStrings(byte[] data, int start)
        {
            List<string> result = new List<string>();
            int begin = start;
            for (int i = start; i < data.Length; i++)
            {
                if (data[i] == 0)
                {
                    // For example, "fw.bin", a zero, "octet", a zero gives ["fw.bin","octet"];
                    // trailing bytes without a final zero are not returned.
                    result.Add(Encoding.ASCII.GetString(data, begin, i - begin));
                    begin = i + 1;
                }
            }
            return result;
        }
        #endregion
    }
}
