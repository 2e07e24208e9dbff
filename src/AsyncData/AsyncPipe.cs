/*
 * Thread-safe FIFO queue that hands items from producers to blocking consumers, optionally bounded
 * so that the oldest item is dropped when it is full. Every member locks the queue object itself,
 * and two manual-reset events mirror its state: DataPresent is set while items are queued and
 * releases Pop and PopAll, and DataClear is set once the queue empties and releases WaitForClear.
 * Producers call Push, PushArray or the + operators. Consumers call Pop, PopAll or TryPopAll, or
 * iterate the pipe, where each step is a blocking Pop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections;

namespace AsyncData
{
    public class AsyncPipe<PipeType> : IEnumerable<PipeType>
    {
        /// <summary>
        /// Holds the queued items and is also the lock object for every member, so queue changes
        /// and event changes happen together.
        /// </summary>
        private Queue<PipeType> Data = new Queue<PipeType>();

        /// <summary>
        /// SetHasData and SetNoData always flip these two events as a pair; the initial states
        /// describe an empty pipe.
        /// </summary>
        private ManualResetEvent DataPresent = new ManualResetEvent(false);
        private ManualResetEvent DataClear = new ManualResetEvent(true);
        /// <summary>
        /// -1 with Overflow false means unbounded; only the one-argument constructor sets a limit.
        /// </summary>
        private int MaxQueueLength = -1;
        private Boolean Overflow;

        #region Constructors,Destructors
        public AsyncPipe()
        {
            this.MaxQueueLength = -1;
            this.Overflow = false;
        }

        /// <summary>
        /// Zero or negative MaxLength throws. A positive one turns on drop-oldest: with MaxLength 3
        /// and a, b, c queued, Push(d) leaves b, c, d.
        /// </summary>
        public AsyncPipe(int MaxLength)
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
        private void SetHasData()
        {
            this.DataPresent.Set();
            this.DataClear.Reset();
        }
        private void SetNoData()
        {
            this.DataPresent.Reset();
            this.DataClear.Set();
        }
        #endregion
        #region Operators
        /// <summary>
        /// Both + operators change and return the same pipe, so pipe += x pushes in place rather
        /// than building a copy.
        /// </summary>
        public static AsyncPipe<PipeType> operator +(AsyncPipe<PipeType> pipe, PipeType element)
        {
            pipe.Push(element);
            return pipe;
        }

        public static AsyncPipe<PipeType> operator +(AsyncPipe<PipeType> pipe, IEnumerable<PipeType> elements)
        {
            pipe.PushArray(elements);
            return pipe;
        }
        #endregion
        #region Work functions

        /// <summary>
        /// A null element is ignored silently; for a value type the test is always false, so
        /// nothing is skipped.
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
                // Wakes threads blocked in Pop or PopAll and makes WaitForClear block again.
                this.SetHasData();
            }
        }

        /// <summary>
        /// The elements are copied first, since they are enumerated twice, once to test for
        /// emptiness and once to queue them; so a one-shot sequence keeps its first item.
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
                    // The bound is checked per element, so with MaxLength 2, pushing a, b, c into
                    // an empty pipe leaves b, c.
                    if (this.Overflow)
                    {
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
        /// Clearing an already empty pipe leaves the events untouched; otherwise it releases
        /// WaitForClear waiters and makes consumers block again.
        /// </summary>
        public void Clear()
        {
            lock (this.Data)
            {
                if (this.Data.Count > 0)
                {
                    this.Data.Clear();
                    this.SetNoData();
                }
            }
        }
        public PipeType Pop()
        {
            while (true)
            {
                // The wait happens outside the lock, and another consumer may take the item before
                // this thread gets the lock, so the count is rechecked and the loop waits again.
                this.DataPresent.WaitOne();
                lock (this.Data)
                {
                    if (this.Data.Count > 0)
                    {
                        PipeType result = this.Data.Dequeue();
                        // Taking the last item resets DataPresent so later consumers block, and
                        // sets DataClear for WaitForClear.
                        if (this.Data.Count == 0)
                        {
                            this.SetNoData();
                        }
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Blocks until at least one item is queued, then drains the whole queue into one array in
        /// FIFO order.
        /// </summary>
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
                        return result;
                    }
                }
            }
        }
        /// <summary>
        /// Never blocks: it returns an empty array when nothing is queued, and marks the pipe empty
        /// in either case.
        /// </summary>
        public PipeType[] TryPopAll()
        {
            lock (this.Data)
            {
                this.SetNoData();
                PipeType[] result = this.Data.ToArray();
                this.Data.Clear();
                return result;
            }
        }

        /// <summary>
        /// Snapshot copy; the items stay queued.
        /// </summary>
        public PipeType[] ToArray()
        {
            lock (this.Data)
            {
                return this.Data.ToArray();
            }
        }

        /// <summary>
        /// Returns at once if the pipe has never held data or has just been emptied; it does not
        /// wait for consumers to finish work on items they have popped.
        /// </summary>
        public void WaitForClear()
        {
            this.DataClear.WaitOne();
        }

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

        /// <summary>
        /// Each enumerator removes the items it yields, so two loops running at once split the
        /// items between them instead of each seeing all of them.
        /// </summary>
        public IEnumerator<PipeType> GetEnumerator()
        {
            return new AsyncPipe<PipeType>._enumerate(this);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private class _enumerate : IEnumerator<PipeType>
        {
            AsyncPipe<PipeType> _items;
            public _enumerate(AsyncPipe<PipeType> pipe)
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
            /// Blocks in Pop and always returns true, so a foreach over the pipe never ends by
            /// itself; Current holds the item removed by the latest call.
            /// </summary>
            public bool MoveNext()
            {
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
