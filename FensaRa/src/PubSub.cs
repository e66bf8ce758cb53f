/*
 * Subscribers buffer published messages in a thread-safe queue and hand them one at a time to an
 * overridden handler on their own worker thread. That thread starts at the first successful topic
 * subscription and stops on Dispose. Meanwhile the publisher side pushes messages in through
 * addMsgToqueue from any thread. A separate static helper scans running processes for any of a
 * list of names, asks the user in a Yes/No box whether to close a match, and closes matches until
 * none remain or the user answers No.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace FensaRa
{
    /// <summary>
    /// Derived classes implement newMessage, which runs on the worker thread rather than on the
    /// caller's or UI thread; setPublisher must be called first or subscribeToTopic returns false.
    /// </summary>
    public abstract class PubSubSubscriber<T> : IDisposable
    {
        private PubSubPublisher<T> m_Publisher;
        private ConcurrentQueue<T> m_ColMsgs;
        private Thread m_WorkerThread;
        /// <summary>
        /// Volatile so the worker thread sees the flag that Dispose sets from another thread.
        /// </summary>
        volatile bool m_ShouldStop;

        public abstract void newMessage(T newmsg);

        public PubSubSubscriber()
        {
            this.m_ColMsgs = new ConcurrentQueue<T>();
            // The thread is created here but not started; as a foreground thread, once started it
            // keeps the process alive until Dispose stops it.
            this.m_WorkerThread = new Thread(reader);
        }

        public void setPublisher(PubSubPublisher<T> publisher)
        {
            m_Publisher = publisher;
        }

        public void Dispose()
        {
            try
            {
                // The worker sees the flag after its current sleep of up to 50 ms and exits;
                // messages still queued at that point are not delivered.
                m_ShouldStop = true;

                if (m_WorkerThread.IsAlive)
                {
                    m_WorkerThread.Join();
                }

            }
            catch (System.Threading.ThreadStateException e) { }
            finally { }
            return;
        }

        public bool subscribeToTopic(string topic)
        {
            bool ret = false;

            if(m_Publisher != null)
            {
                ret = m_Publisher.subscribeToTopic(topic, this);
            }


            // Only the first successful subscription starts the worker; later calls see IsAlive
            // and skip, since a Thread can be started only once.
            if (ret && !m_WorkerThread.IsAlive)
            {
                m_WorkerThread.Start();
                while (!m_WorkerThread.IsAlive);
            }
            return ret;
        }

        protected bool unsubscribeFromTopic(string topic)
        {
            bool ret = false;
            return ret;
        }

        public bool addMsgToqueue(string topic, T newmsg)
        {
            bool ret = false;

            // The concurrent queue lets any thread enqueue while the worker dequeues.
            m_ColMsgs.Enqueue(newmsg);

            return ret;
        }

        // start of messagequeue stuff

        //Consumer Delegate
        public void reader()
        {
            T newmsg;
            // Each pass drains the whole queue, then sleeps 50 ms, so a new message waits up to
            // about 50 ms plus the time spent handling those ahead of it.
            while (!m_ShouldStop)
            {
                while (m_ColMsgs.TryDequeue(out newmsg))
                {
                    newMessage(newmsg);
                }
                Thread.Sleep(50);
            }
      
        }

    }

    public static class VerifyOtherProcess
    {

        /// <summary>
        /// The process's name, or "" for a process that has exited since it was listed (its name
        /// can no longer be read), so that it matches no listed name.
        /// </summary>
        private static string nameOf(Process process)
        {
            try
            {
                return process.ProcessName;
            }
            catch (InvalidOperationException)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns -1 when no running process name contains any listed name (case-insensitive
        /// substring match). Each match overwrites ret, so a later process or name can replace an
        /// earlier index. The scan stops early only when a process leaves ret at 0. Example: names
        /// ["app","helper"] with only helper running gives 1.
        /// </summary>
        private static int IsProcessOpen(List<string> processName)
        {
            int ret = -1;
            foreach (Process clsProcess in Process.GetProcesses())
            {
                for (int i = 0; i < processName.Count; i++)
                {
                    if (nameOf(clsProcess).ToLower().Contains(processName[i].ToLower()))
                    {
                        ret = i;
                    }
                }

                if (ret == 0) break;
            }

            return ret;
        }

        private static bool CloseProcess(string processName)
        {
            bool ret = true;
            // Only the first process whose name contains the text is closed; when none matches,
            // the method returns true.
            Process myProcess = Process.GetProcesses().FirstOrDefault(x => nameOf(x).ToLower().Contains(processName.ToLower()));

            if (myProcess != null)
            {
                try
                {
                    // Asks the process to close its main window, waits 500 ms, and kills it only
                    // if it is still running.
                    myProcess.CloseMainWindow();
                    Thread.Sleep(500);

                    if (!myProcess.HasExited)
                    {
                        myProcess.Kill();
                    }

                    Thread.Sleep(500);
                    myProcess.Refresh();
                    ret = true;
                }
                catch (Exception ex)
                {
                    ret = false;
                    Console.Out.Write("Kill Process exception: '{0}'\n", ex.Message);
                }

                if (ret)
                {
                    Console.Out.Write("Process '{0}' closed\n", processName);
                }
                else
                    Console.Out.Write("ERROR: Process '{0}' not closed\n", processName);
            }
            return ret;
        }

        public static bool verifyOtherProcess(List<string> process_names, string errorMessage = "", string errorTitle = "")
        {
            bool ret = true;

            int i = IsProcessOpen(process_names);
                      
            while (i >= 0)
            {
               string message;
               if (errorMessage == "")
               {
                    message = string.Format("{0} is running, and it may interfere with this application. Do you want to close it?", process_names[i]);
               }
               else
                    message = string.Format(errorMessage, process_names[i]);

                if (errorTitle == "")
                {
                    errorTitle = "Other process running";
                }

                // Answering No returns false at once and leaves the remaining processes running.
                if (MessageBox.Show(message, errorTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.No)
                {
                    ret = false;
                    break;
                }
                else
                {
                    // On Yes at index 0, that process is closed (an exception is thrown if that
                    // fails), then after 4 s the next listed name is closed too. For example,
                    // names ["A","B"] with A running closes A, then B if it is running. Any other
                    // index closes just that one name.
                    if (i == 0)
                    {
                        if (!CloseProcess(process_names[i]))
                        {
                            throw new Exception("CloseProcess Failed");
                        }

                        Thread.Sleep(4000);
                        i ++;
                    }

                    if (i < process_names.Count)
                    {
                        CloseProcess(process_names[i]);
                    }
                }

                // Rescans, so the prompt repeats until no listed name matches.
                i = IsProcessOpen(process_names);

            }


            return ret;
        }
         

      
    }
}
