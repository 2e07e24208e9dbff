/*
 * Writes an EAS state, a new Dm value, or both to one tag in the background and passes the outcome
 * to a callback. Run expects a List<object> of exactly [Tag, bool? setEas, Dm newDm]. DoWork
 * unpacks it by position and calls App.Reader for each requested write. It then packs the result
 * of each part into an EasDmWriteResult, which the completion handler passes to the callback.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TagService.Models;

namespace TagService.Rfid
{
    /// <summary>
    /// Фоновый работник по чтению меток
    /// </summary>
    internal class WriteEasDmWorker : BackgroundWorker
    {
        /// <summary>
        /// Колбек при записи метки
        /// </summary>
        private ResultCallback _resultCallback;

        public WriteEasDmWorker(ResultCallback callback)
        {
            _resultCallback = callback;
        }

        /// <summary>
        /// Работа
        /// </summary>
        /// <param name="argument"></param>
        public void Run(object argument)
        {
            // Unlike BWReadTags there is no lock. Each call starts its own worker, so overlapping
            // calls write and report independently.
            var worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            worker.RunWorkerAsync(argument);
        }

        /// <summary>
        /// Событие окончания работы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The result is null when DoWork threw, for example on a short or wrongly typed
            // argument list, so the callback must accept null.
            var result = (EasDmWriteResult)e.Result;
            _resultCallback.Invoke(result);
        }

        /// <summary>
        /// Событие работы записи метки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Параметры
                var param = (List<object>)e.Argument;
                var tag = (Tag)param[0];
                // A null setEas leaves EAS untouched, true sets it and false clears it.
                bool? setEas = (bool?)param[1];
                var newDm = (Dm)param[2];
                
                //Ответ
                bool? easRes = null;
                // Each result stays null for a part that was not requested, so the caller can tell
                // "not asked" (null) from "failed" (false).
                bool? dmRes = null;
                
                //Пишем
                if (setEas != null)
                {
                    if (setEas.Value)
                    {
                        easRes = App.Reader.SetEas(tag.Sn);
                    }
                    else
                    {
                        easRes = App.Reader.UnsetEas(tag.Sn);
                    }
                }

                if (newDm != null)
                {
                    // If the tag already holds this Dm by the == operator of Dm, the reader is not
                    // called and the result counts as success.
                    dmRes = tag.Dm == newDm || App.Reader.WriteDm(tag.Sn, newDm);
                }

                e.Result = new EasDmWriteResult()
                                       {
                                           Tag = tag,
                                           EasRes = easRes,
                                           DmRes = dmRes
                                       };
            }
            catch
            {
                e.Result = null;
            }
        }
    }
}
