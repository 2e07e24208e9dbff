using System;
using System.ComponentModel;

namespace TagService.Rfid
{
    /// <summary>
    /// Фоновый работник по чтению меток
    /// </summary>
    public class BWIsReaderOpen : BackgroundWorker
    {
        /// <summary>
        /// Колбек при чтении считывателя
        /// </summary>
        private IsReaderOpenCallback _isReaderOpenCallback;

        private object locker = new object();

        public BWIsReaderOpen(IsReaderOpenCallback callback)
        {
            _isReaderOpenCallback = callback;
        }

        /// <summary>
        /// Работа
        /// </summary>
        public void Run()
        {
            lock (locker)
            {
                // Each Run starts a new inner BackgroundWorker, so calls can overlap. The class
                // itself is never run as a worker.
                var worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Событие окончания работы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (locker)
            {
                // The cast is always safe because DoWork sets a bool on both paths. The lock makes
                // callbacks from overlapping runs take turns.
                var result = (bool) e.Result;
                //Вызываем колбэк
                _isReaderOpenCallback.Invoke(result);
            }
        }

        /// <summary>
        /// Событие работы считывателя
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Считываем
                // A reader exception counts as not connected, so the callback always gets a value.
                e.Result = App.Reader.IsConnected();
            }
            catch (Exception)
            {
                e.Result = false;
            }
        }
    }
}
