using System;
using System.Threading;
using SelroVia;
using static UPTK_Extension.UPTK_Extension_Wrapper;

namespace DorroVan
{
    /// <summary>
    /// Receive loop for the data the devices send to the updater (update-status frames): each
    /// frame read from the UPTK tag channel (ReadTAG) is raised as RxUpdateDataEvent with the
    /// sender's IP and MAC. Setting ExitLoop ends the loop after the current read.
    /// </summary>
    public static class RxWorker
    {
        public delegate void RxUpdateDataHandler(string senderIp, string senderMac, byte[] data);

        public static event RxUpdateDataHandler RxUpdateDataEvent;

        private const int ReadTimeoutMs = 500;
        private static Thread m_thread;

        public static bool ExitLoop { get; set; }

        /// <summary>
        /// Starts the loop unless it already runs.
        /// </summary>
        public static void StartService()
        {
            if (m_thread != null && m_thread.IsAlive)
                return;

            ExitLoop = false;
            m_thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "RxWorker" };
            m_thread.Start();
        }

        private static void ReceiveLoop()
        {
            Utils.LogV("RxWorker started");
            while (!ExitLoop)
            {
                try
                {
                    DATAFORREADTAGS rx = new DATAFORREADTAGS();
                    int len = readTAG_Size(rx, ReadTimeoutMs);
                    if (len > 0 && rx.data != null && !ExitLoop)
                    {
                        byte[] data = rx.data;
                        if (data.Length > len)
                        {
                            data = new byte[len];
                            Array.Copy(rx.data, data, len);
                        }
                        RxUpdateDataEvent?.Invoke(rx.remote_ip, rx.mac, data);
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogException(ex);
                    Thread.Sleep(ReadTimeoutMs);
                }
            }
            Utils.LogV("RxWorker stopped");
        }
    }
}
