/*
 * Writes Dm values to tags on a background thread and retries failures. Callers push (serial
 * number, Dm) pairs into DmWriteCommands. ThreadWorks enumerates the pipe, writes each pair
 * through App.Reader and raises DmWrited with the result, then pushes a failed pair back so it is
 * tried again. Start replaces the pipe before the thread runs, so commands must be pushed after
 * Start.
 */
using System.Collections.Generic;
using System.Threading;
using TagService.Models;

namespace TagService.Utils
{
    /// <summary>
    /// Фоновый работник по чтению меток
    /// </summary>
    public class DmWriteWorker
    {
        /// <summary>
        /// Поток работника
        /// </summary>
        private Thread dmThread;

        public event WriteDmEventHandler DmWrited;
        public delegate void WriteDmEventHandler(string sn, bool res);

        /// <summary>
        /// Событие записи метки
        /// </summary>
        private void OnDmWrited(string sn, bool res)
        {
            if (DmWrited != null)
            {
                DmWrited(sn, res);
            }
        }

        /// <summary>
        /// Комманды по записи
        /// </summary>
        public AsyncData.AsyncPipe<KeyValuePair<string, Dm>> DmWriteCommands = new AsyncData.AsyncPipe<KeyValuePair<string, Dm>>();

        /// <summary>
        /// Запускает работника
        /// </summary>
        public DmWriteWorker Start()
        {
            dmThread = new Thread(ThreadWorks) {IsBackground = true};
            DmWriteCommands = new AsyncData.AsyncPipe<KeyValuePair<string, Dm>>();
            dmThread.Start();

            return this;
        }

        /// <summary>
        /// Останавливает работника
        /// </summary>
        public void Stop()
        {
            try
            {
                if (dmThread != null)
                {
                    // Aborting ends the loop. Commands left in the pipe are not carried over,
                    // because the next Start builds a new pipe.
                    dmThread.Abort();
                }
            }
            catch { }
        }

        private bool WriteDm(string sn, Dm newDm)
        {
            try
            {
                if (newDm != null)
                {
                    return App.Reader.WriteDm(sn, newDm);
                }
                // A null Dm counts as failure, so it is reported and queued again like any other
                // failed write.
                return false;
            }
            catch
            {
                return false;
            }
        }

        private void ThreadWorks()
        {
            // Обработка комманд
            foreach (var comm in DmWriteCommands)
            {
                var res = WriteDm(comm.Key, comm.Value);
                // The event fires for every attempt, failures included, so a subscriber can see
                // the same serial number several times.
                OnDmWrited(comm.Key, res);

                // Если запись не удалась
                if (!res)
                {
                    // The pair goes back into the same pipe the loop is reading, with no limit on
                    // attempts.
                    DmWriteCommands.Push(comm);
                }
            }
        }
    }
}
