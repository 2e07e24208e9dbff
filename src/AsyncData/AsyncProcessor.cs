/*
 * Runs a fixed pool of background threads that each loop over one shared AsyncPipe. Each thread
 * passes every item to the supplied Drop callback, then waits on a pause gate, then sleeps
 * SleepPeriod milliseconds. Producers push into the public pipe field. PauseWhenCan and ResumeAll
 * close and open the gate, and ForceStopClear aborts the threads and drains whatever is left in
 * the pipe.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace AsyncData
{
    public class AsyncProcessor<PipeType>
    {
        int waittime;
        private Drop Proc;
        public delegate void Drop(PipeType el);

        /// <summary>
        /// Threads start in the constructor and block here until items are pushed.
        /// </summary>
        public readonly AsyncPipe<PipeType> pipe = new AsyncPipe<PipeType>();
        private List<Thread> threads = new List<Thread>();
        private ManualResetEvent IsNoPauseAll = new ManualResetEvent(true);
        public AsyncProcessor(Drop OnProc, int Threads, int SleepPeriod)
        {
            Proc = OnProc;
            this.waittime = SleepPeriod;
            this.PrepareThreads(Threads, this.DoProcDrop);
        }

        /// <summary>
        /// Workers finish the item in hand and then block before taking the next one.
        /// </summary>
        public void PauseWhenCan()
        {
            IsNoPauseAll.Reset();
        }

        public void ResumeAll()
        {
            IsNoPauseAll.Set();
        }
        public void ForceStopClear()
        {
            foreach(Thread th in threads)
            {
                try
                {
                    th.Abort();
                }
                catch { }
            }
            pipe.TryPopAll();
        }
        private void PrepareThreads(Int32 Threads, ThreadStart Proc)
        {
            // Thread names combine the delegate's text, the element type and the loop index.
            string name = "AsyncProcessor(" + Proc.ToString() + ")<" + typeof(PipeType).ToString()+ "> №";
            for (int i = 0; i < Threads; i++)
            {
                Thread thread = new Thread(Proc) { Name = name + i.ToString(), IsBackground = true };
                threads.Add(thread);
                thread.Start();
            }
        }

        private void DoProcDrop()
        {
            foreach (PipeType el in pipe)
            {
                Proc(el);
                IsNoPauseAll.WaitOne();
                Thread.Sleep(waittime);
            }
        }
    }
}
