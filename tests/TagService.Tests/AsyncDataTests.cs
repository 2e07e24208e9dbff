/*
 * Exercises the AsyncData queues and processor in-process: ordering and capacity rules of
 * AsyncPipe and AsyncProcessablePipe, refusal of non-positive capacities, the WaitForProcessed
 * handshake between a producer and an enumerating consumer, and AsyncProcessor handing pushed
 * items to a delegate. Each test builds its own instances, so the tests share no state. The thread
 * tests coordinate through events and bounded joins.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AsyncData;
using Xunit;

namespace TagService.Tests
{
    public class AsyncDataTests
    {
        [Fact]
        public void PipesHandOutInOrder()
        {
            // Push and PushArray feed the same queue, so three Pops must return single and array
            // items in the order they were pushed.
            var pipe = new AsyncPipe<int>();
            pipe.Push(1);
            pipe.PushArray(new[] { 2, 3 });
            var processable = new AsyncProcessablePipe<int>();
            processable.PushArray(new[] { 1, 2, 3 });

            Assert.Equal(new[] { 1, 2, 3 }, new[] { pipe.Pop(), pipe.Pop(), pipe.Pop() });
            Assert.Equal(new[] { 1, 2, 3 }, processable.PopAll());
            // Three Pops of three pushed items leave the plain pipe empty.
            Assert.Equal(0, pipe.Count);
        }

        [Fact]
        public void BoundedPipesDropTheOldest()
        {
            // With capacity 3, pushing a, b, c, d makes room for d by discarding a rather than
            // refusing d.
            var pipe = new AsyncPipe<string>(3);
            var processable = new AsyncProcessablePipe<string>(3);
            foreach (var item in new[] { "a", "b", "c", "d" })
            {
                pipe.Push(item);
                processable.Push(item);
            }

            Assert.Equal(new[] { "b", "c", "d" }, pipe.ToArray());
            Assert.Equal(new[] { "b", "c", "d" }, processable.ToArray());
        }

        [Fact]
        public void ZeroOrNegativeLengthIsRefused()
        {
            // ThrowsAny accepts any exception type, so these only require that construction fails,
            // not how.
            Assert.ThrowsAny<Exception>(() => new AsyncPipe<int>(0));
            Assert.ThrowsAny<Exception>(() => new AsyncProcessablePipe<int>(-1));
        }

        [Fact]
        public void WaitForProcessedReturnsOnlyAfterTheConsumerMovesOn()
        {
            var pipe = new AsyncProcessablePipe<int>();
            var taken = new ManualResetEvent(false);
            var moveOn = new ManualResetEvent(false);
            // The consumer takes item 1, signals taken, then holds the item until moveOn; its
            // second MoveNext is the moving on that should release WaitForProcessed. The thread is
            // background so it cannot keep the test run alive if that call waits for more items.
            new Thread(() =>
            {
                using (var items = pipe.GetEnumerator())
                {
                    items.MoveNext();
                    taken.Set();
                    moveOn.WaitOne();
                    items.MoveNext();
                }
            }) { IsBackground = true }.Start();

            pipe.Push(1);
            Assert.True(taken.WaitOne(5000));
            var processed = new Thread(pipe.WaitForProcessed);
            processed.Start();
            // Join(300) returning false shows WaitForProcessed is still blocked while the consumer
            // holds item 1.
            Assert.False(processed.Join(300));

            moveOn.Set();
            Assert.True(processed.Join(5000));

            // Items cleared before any consumer took them leave nothing to wait for.
            var cleared = new AsyncProcessablePipe<int>();
            cleared.Push(1);
            cleared.Clear();
            // Background, so a wait that never returns fails the Join instead of keeping the
            // process alive.
            var clearedWait = new Thread(cleared.WaitForProcessed) { IsBackground = true };
            clearedWait.Start();
            Assert.True(clearedWait.Join(5000));
        }

        [Fact]
        public void ProcessorHandsEachItemToItsDelegate()
        {
            var seen = new List<int>();
            var all = new CountdownEvent(3);
            var processor = new AsyncProcessor<int>(el =>
            {
                // The lock guards the list against concurrent delegate calls.
                lock (seen) seen.Add(el);
                all.Signal();
            }, 2, 0);

            processor.pipe.PushArray(new[] { 1, 2, 3 });

            Assert.True(all.Wait(5000));
            // Sorted because the order across processor threads is not fixed; only that each item
            // arrived once is checked.
            seen.Sort();
            Assert.Equal(new[] { 1, 2, 3 }, seen);
        }
    }
}
