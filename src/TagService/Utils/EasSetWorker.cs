/*
 * Sets or clears the EAS state of tags on a background thread and retries failures. Callers push
 * (serial number, true to set or false to clear) pairs into EasCommands. ThreadWorks enumerates
 * the pipe, calls App.Reader.SetEas or UnsetEas for each pair, raises EasSetted with the result,
 * and pushes a failed pair back for another try. Start replaces the pipe before the thread starts,
 * so commands must be pushed after Start.
 */
using System.Collections.Generic;
using System.Threading;

namespace TagService.Utils
{
    /// <summary>
    /// Фоновый работник по установке ант. метки
    /// </summary>
    public class EasSetWorker
    {
        /// <summary>
        /// Поток работника
        /// </summary>
        private Thread easThread;

        public event SetEasEventHandler EasSetted;
        public delegate void SetEasEventHandler(string sn, bool res);

        /// <summary>
        /// Событие установки антикражной метки
        /// </summary>
        private void OnEasSetted(string sn, bool res)
        {
            if (EasSetted != null)
            {
                EasSetted(sn, res);
            }
        }

        /// <summary>
        /// Комманды по записи
        /// </summary>
        public AsyncData.AsyncPipe<KeyValuePair<string, bool>> EasCommands = new AsyncData.AsyncPipe<KeyValuePair<string, bool>>();

        /// <summary>
        /// Запускает работника
        /// </summary>
        public EasSetWorker Start()
        {
            // As a background thread it does not keep the process alive when the application
            // exits.
            easThread = new Thread(ThreadWorks) {IsBackground = true};
            EasCommands = new AsyncData.AsyncPipe<KeyValuePair<string, bool>>();
            easThread.Start();

            return this;
        }

        /// <summary>
        /// Останавливает работника
        /// </summary>
        public void Stop()
        {
            try
            {
                if (easThread != null)
                {
                    easThread.Abort();
                }
            }
            catch { }
        }

        private bool SetEas(string sn, bool val)
        {
            try
            {
                // Any exception from the reader is reported as failure, so it takes the retry path
                // instead of ending the thread.
                return val ? App.Reader.SetEas(sn) : App.Reader.UnsetEas(sn);
            }
            catch
            {
                return false;
            }
        }

        private void ThreadWorks()
        {
            // Обработка комманд
            foreach (var comm in EasCommands)
            {
                var res = SetEas(comm.Key, comm.Value);
                // The event fires for each attempt, successful or not.
                OnEasSetted(comm.Key, res);

                // Если запись не удалась
                if (!res)
                {
                    // A failed pair goes back into the pipe being read, so it is attempted again
                    // with no limit on tries.
                    EasCommands.Push(comm);
                }
            }
        }
    }
}
