/*
 * Blocking FIFO with the same push, pop and bound behaviour as AsyncPipe, extended with a count of
 * items handed to consumers but not yet reported done. Pop, PopAll and TryPopAll add to that
 * count, and ProcessedOne and ProcessedAll lower it. Each assignment through the waitProcessItems
 * setter sets DataProcessed when the count is zero and resets it otherwise; WaitForProcessed waits
 * on that event. Pushing data also resets DataProcessed. Enumerating the pipe reports each item as
 * processed when the loop asks for the next one, and all of these changes are made under the lock
 * on the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections;

namespace AsyncData
{
    public class AsyncProcessablePipe<PipeType> : IEnumerable<PipeType>
    {
        #region Count Proc
        /// <summary>
        /// Number of items popped but not yet reported processed; change it only through
        /// waitProcessItems so that DataProcessed follows.
        /// </summary>
        private int ProcessCount;
        private int waitProcessItems
        {
            get
            {
                return ProcessCount;
            }
            // Example: with the count at 1, ProcessedOne assigns 0, which sets DataProcessed and
            // releases WaitForProcessed callers; a later PopAll of 3 assigns 3 and resets it.
            set
            {
                ProcessCount = value;
                if (ProcessCount == 0)
                {
                    DataProcessed.Set();
                }
                else
                {
                    DataProcessed.Reset();
                }
            }
        }
        #endregion
        private Queue<PipeType> Data = new Queue<PipeType>();

        private ManualResetEvent DataPresent = new ManualResetEvent(false);
        private ManualResetEvent DataClear = new ManualResetEvent(true);
        /// <summary>
        /// Starts set, since a new pipe has nothing pending.
        /// </summary>
        private ManualResetEvent DataProcessed = new ManualResetEvent(true);
        private int MaxQueueLength = -1;
        private Boolean Overflow;
        #region Constructors,Destructors
        public AsyncProcessablePipe()
        {
            this.MaxQueueLength = -1;
            this.Overflow = false;
        }

        /// <summary>
        /// Same bound rule as AsyncPipe: zero or negative throws, and a positive value enables
        /// dropping the oldest queued item.
        /// </summary>
        public AsyncProcessablePipe(int MaxLength)
        {
            if (MaxLength <= 0)
            {
                throw new NoSenseZeroBufferError();
            }
            this.Overflow = true;
            this.MaxQueueLength = MaxLength;
        }
        #endregion
        #region privates
        /// <summary>
        /// New data also resets DataProcessed, so WaitForProcessed blocks until that data is popped
        /// and reported done.
        /// </summary>
        private void SetHasData()
        {
            this.DataPresent.Set();
            this.DataClear.Reset();
            this.DataProcessed.Reset();
        }
        /// <summary>
        /// Leaves DataProcessed alone, because items already handed out still have to be reported.
        /// </summary>
        private void SetNoData()
        {
            this.DataPresent.Reset();
            this.DataClear.Set();
        }
        #endregion
        #region Operators
        public static AsyncProcessablePipe<PipeType> operator +(AsyncProcessablePipe<PipeType> pipe, PipeType element)
        {
            pipe.Push(element);
            return pipe;
        }

        public static AsyncProcessablePipe<PipeType> operator +(AsyncProcessablePipe<PipeType> pipe, IEnumerable<PipeType> elements)
        {
            pipe.PushArray(elements);
            return pipe;
        }
        #endregion
        #region Work functions
        public void Clear()
        {
            lock (this.Data)
            {
                if (this.Data.Count > 0)
                {
                    this.Data.Clear();
                    this.SetNoData();
                    // The cleared items are never handed out, so only items already popped
                    // are left to wait for.
                    if (this.waitProcessItems == 0)
                    {
                        this.DataProcessed.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Null elements are dropped. A full bounded queue loses its oldest item, which was never
        /// popped and so never entered the pending count.
        /// </summary>
        public void Push(PipeType element)
        {
            if (element == null)
            {
                return;
            }
            lock (this.Data)
            {
                if (this.Overflow)
                {
                    if (this.Data.Count >= this.MaxQueueLength)
                    {
                        this.Data.Dequeue();
                    }
                }
                this.Data.Enqueue(element);
                this.SetHasData();
            }
        }

        /// <summary>
        /// The elements are copied first, so a single-pass sequence keeps its first item through
        /// the probe. Nulls are not filtered here as they are in Push.
        /// </summary>
        public void PushArray(IEnumerable<PipeType> elements)
        {
            elements = elements.ToArray();
            if (!elements.GetEnumerator().MoveNext())
            {
                return;
            }
            lock (this.Data)
            {
                Boolean any = false;
                foreach (PipeType element in elements)
                {
                    any = true;
                    if (this.Overflow)
                    {
                        // The bound is checked per element, so a batch larger than the limit keeps
                        // only its newest items.
                        if (this.Data.Count >= this.MaxQueueLength)
                        {
                            this.Data.Dequeue();
                        }
                    }
                    this.Data.Enqueue(element);
                }
                if (any)
                {
                    this.SetHasData();
                }
            }
        }

        /// <summary>
        /// Counts the item as pending before returning it, so the caller owes one ProcessedOne, or
        /// a ProcessedAll, for it.
        /// </summary>
        public PipeType Pop()
        {
            while (true)
            {
                this.DataPresent.WaitOne();
                lock (this.Data)
                {
                    if (this.Data.Count > 0)
                    {
                        this.waitProcessItems = waitProcessItems + 1;
                        if (this.Data.Count == 1)//that's mean now is last item
                        {
                            // Runs before the Dequeue but still inside the lock, so no other
                            // thread can see the events out of step with the queue.
                            SetNoData();
                        }
                        return this.Data.Dequeue();
                    }
                }
            }
        }

        public PipeType[] PopAll()
        {
            while (true)
            {
                DataPresent.WaitOne();
                lock (this.Data)
                {
                    if (this.Data.Count > 0)
                    {
                        this.SetNoData();
                        PipeType[] result = this.Data.ToArray();
                        this.Data.Clear();
                        // The whole drained batch is added to the pending count: 2 pending plus a
                        // PopAll of 3 makes 5.
                        this.waitProcessItems += result.Length;
                        return result;
                    }
                }
            }
        }
        /// <summary>
        /// Never blocks. An empty queue returns an empty array and leaves the count unchanged,
        /// although the assignment still re-evaluates DataProcessed.
        /// </summary>
        public PipeType[] TryPopAll()
        {
            lock (this.Data)
            {
                this.SetNoData();
                PipeType[] result = this.Data.ToArray();
                this.Data.Clear();
                this.waitProcessItems += result.Length;
                return result;
            }
        }
        public PipeType[] ToArray()
        {
            lock (this.Data)
            {
                return this.Data.ToArray();
            }
        }
        /// <summary>
        /// Every popped item needs one such call for the count to reach zero and WaitForProcessed
        /// to return.
        /// </summary>
        public void ProcessedOne()
        {
            lock (Data)
            {
                this.waitProcessItems = waitProcessItems - 1;
            }
        }
        /// <summary>
        /// Zeroes the count however many items are out, which sets DataProcessed at once.
        /// </summary>
        public void ProcessedAll()
        {
            lock (Data)
            {
                this.waitProcessItems = 0;
            }
        }
        /// <summary>
        /// Waits only for the queue to empty, not for popped items to be processed;
        /// WaitForProcessed waits for that.
        /// </summary>
        public void WaitForClear()
        {
            this.DataClear.WaitOne();
        }
        public void WaitForProcessed()
        {
            this.DataProcessed.WaitOne();
        }
        /// <summary>
        /// Counts queued items only; popped but unprocessed items are not included.
        /// </summary>
        public Int32 Count
        {
            get
            {
                lock (this.Data)
                {
                    return this.Data.Count;
                }
            }
        }
        #endregion
        #region Enumerator

        public IEnumerator<PipeType> GetEnumerator()
        {
            return new AsyncProcessablePipe<PipeType>._enumerate(this);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private class _enumerate : IEnumerator<PipeType>
        {
            AsyncProcessablePipe<PipeType> _items;
            public _enumerate(AsyncProcessablePipe<PipeType> pipe)
            {
                this._items = pipe;
            }
            PipeType current;
            public PipeType Current
            {
                get { return current; }
            }

            public void Dispose()
            { }

            object System.Collections.IEnumerator.Current
            {
                get { return current; }
            }
            /// <summary>
            /// Stays false until the first item is taken, so the first MoveNext reports nothing as
            /// processed.
            /// </summary>
            Boolean HasCurrent = false;
            /// <summary>
            /// Reports the previous item before blocking for the next one, so the foreach body
            /// counts as that item's processing. The last item taken stays pending until MoveNext
            /// is called again, and the method always returns true.
            /// </summary>
            public bool MoveNext()
            {                
                if (HasCurrent)
                {
                    _items.ProcessedOne();
                }
                HasCurrent = true;
                current = _items.Pop();
                return true;
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
