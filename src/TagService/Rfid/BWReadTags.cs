/*
 * Reads RFID tags in the background and hands the list to a callback. Run starts a new
 * BackgroundWorker. Its DoWork asks App.Reader.GetSnDms for the tags, passing the stored EAS flag.
 * The completion handler casts the result to a tag list and invokes the callback under the same
 * lock that Run takes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TagService.Models;

namespace TagService.Rfid
{
    /// <summary>
    /// Фоновый работник по чтению меток
    /// </summary>
    public class BWReadTags : BackgroundWorker
    {
        /// <summary>
        /// Колбек при чтении считывателя
        /// </summary>
        private ReadTagsCallback _readTagsCallback;

        private bool _showErrorTags;

        private bool _getEas;

        private object locker = new object();

        /// <summary>
        /// By default tags are read with EAS data, since getEas is true unless the caller says
        /// otherwise.
        /// </summary>
        public BWReadTags(ReadTagsCallback callback, bool showErrorTags = false, bool getEas = true)
        {
            _readTagsCallback = callback;
            _showErrorTags = showErrorTags;
            _getEas = getEas;
        }

        /// <summary>
        /// Работа
        /// </summary>
        public void Run()
        {
            lock (locker)
            {
                // A new worker is made on every call, so two Run calls in a row start two
                // independent reads. The lock only orders the setup, not the reads themselves.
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
            // Callbacks from overlapping reads are invoked one at a time.
            lock (locker)
            {
                var result = (List<Tag>)e.Result;
                //Вызываем колбэк
                _readTagsCallback.Invoke(result);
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
                //Считываем
                e.Result = App.Reader.GetSnDms(_getEas, true);
            }
            catch
            {
                // A failed read gives an empty list instead of an exception, so the cast in the
                // completion handler always succeeds. The callback then sees a failure the same
                // way as no tags in range.
                e.Result = new List<Tag>();
            }
        }
    }
}
