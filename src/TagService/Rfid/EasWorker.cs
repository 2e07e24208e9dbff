/*
 * Sets an anti-theft (EAS) value on tags one at a time, on a background thread, through a native
 * reader library. Callers push tag serial numbers into EasCommands. ThreadWorks enumerates that
 * pipe and calls RfidEASSetPtr with the byte fixed at construction. It raises EasSetted only for
 * serial numbers where the native call returned 1. Start replaces EasCommands with a new pipe
 * before the thread begins, so commands must be pushed after Start.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace TagService.Rfid
{
    /// <summary>
    /// Фоновый работник по чтению меток
    /// </summary>
    internal class EasWorker
    {
        /// <summary>
        /// Поток работника
        /// </summary>
        private Thread easThread;

        /// <summary>
        /// The same byte is sent for every tag this instance handles.
        /// </summary>
        private byte _value;

        /// <summary>
        /// Only a return of 1 counts as success in SetEas. readerNo defaults to reader 1.
        /// </summary>
        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidEASSetPtr(StringBuilder uid, byte value, int readerNo = 1);

        public event SetEasEventHandler EasSetted;
        public delegate void SetEasEventHandler(string sn);

        /// <summary>
        /// Событие установки антикражной метки
        /// </summary>
        private void OnEasSetted(string sn)
        {
            if (EasSetted != null)
            {
                EasSetted(sn);
            }
        }

        /// <summary>
        /// Комманды по записи
        /// </summary>
        public AsyncData.AsyncPipe<string> EasCommands = new AsyncData.AsyncPipe<string>();

        public EasWorker(byte value)
        {
            _value = value;
        }

        /// <summary>
        /// Запускает работника
        /// </summary>
        public EasWorker Start()
        {
            easThread = new Thread(ThreadWorks) {IsBackground = true};
            EasCommands = new AsyncData.AsyncPipe<string>();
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

        private bool SetEas(string sn)
        {
            try
            {
                // The serial number goes to the native call as a StringBuilder buffer. Any
                // exception from the call, such as a missing DLL, is reported as failure.
                return RfidEASSetPtr(new StringBuilder(sn), _value) == 1;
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
                var res = SetEas(comm);
                if (res)
                {
                    // Failures raise no event and are not queued again, unlike the workers in
                    // Utils that push failed commands back.
                    OnEasSetted(comm);
                }
            }
        }
    }
}
