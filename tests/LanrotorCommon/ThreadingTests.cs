/*
 * Tests the threading and timing helpers. An Agent runs queued delegates in order on one thread of
 * its own, can go on after an exception while reporting it, and hosts an AgentTimer. Timer
 * constructors that refuse a null argument must leave nothing that fails when finalized. Span
 * converts long durations, and ThreadPipe carries items from several producer tasks to one
 * receiver. Every agent is disposed in finally or using, so its thread ends even when an assertion
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Timing;
using Xunit;

namespace Tests.LanrotorCommon
{
    public class ThreadingTests
    {
        [Fact]
        public void Agent_RunsQueuedWorkInOrderOnItsOwnThread()
        {
            var agent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.Default);
            try
            {
                var order = new List<int>();
                var threads = new HashSet<int>();
                for (var i = 0; i < 3000; i++)
                {
                    // Copies i so that each delegate records its own number and not the loop's
                    // final value.
                    var n = i;
                    agent.InvokeAsync(() => { order.Add(n); threads.Add(Environment.CurrentManagedThreadId); });
                }

                // This no-op is queued last; with in-order execution, its handle is set only after
                // all 3000 earlier items have run.
                var last = agent.InvokeAsyncWithWaitHandle(() => { });
                Assert.True(last.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5)));

                Assert.Equal(Enumerable.Range(0, 3000), order);
                // All the work ran on one thread, and not on the test's thread.
                Assert.Single(threads);
                Assert.NotEqual(Environment.CurrentManagedThreadId, threads.Single());
            }
            finally
            {
                agent.Dispose();
            }
        }

        [Fact]
        public void Agent_ContinuingOnExceptions_ReportsThemAndRunsLaterWork()
        {
            var agent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.ContinueOnUnhandledExceptions);
            try
            {
                Exception reported = null;
                // The report can come after last completes, so the check further down waits for it
                // with a timeout.
                agent.UnhandledException += (sender, e) => reported = (Exception)e.ExceptionObject;
                var ran = false;

                // The busy task holds the agent, so the throwing task and the later one are taken
                // together; the agent survives the exception and still runs the later one.
                using (var busy = new ManualResetEventSlim())
                {
                    // Holds the agent for up to five seconds, until busy is set.
                    agent.InvokeAsync(() => busy.Wait(TimeSpan.FromSeconds(5)));
                    agent.InvokeAsync(() => throw new InvalidOperationException("boom"));
                    var last = agent.InvokeAsyncWithWaitHandle(() => ran = true);
                    // Releases the busy task only after all three items are queued.
                    busy.Set();
                    Assert.True(last.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5)));
                }
                Assert.True(ran);
                Assert.True(SpinWait.SpinUntil(() => reported != null, TimeSpan.FromSeconds(5)));
                Assert.Equal("boom", reported.Message);
            }
            finally
            {
                agent.Dispose();
            }
        }

        [Fact]
        public void AgentTimer_FiresRepeatedlyOnTheAgentThread()
        {
            var agent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.Default);
            try
            {
                var fired = 0;
                var onAgent = true;
                using (var done = new ManualResetEventSlim())
                using (new AgentTimer(agent, "test", TimeSpan.FromMilliseconds(10), TimeSpan.FromMilliseconds(10), now =>
                {
                    // onAgent turns false for good if any tick sees IsInvokeRequired set.
                    onAgent &= !agent.IsInvokeRequired;
                    // The third tick signals done; first due time and period are both 10 ms.
                    if (++fired == 3)
                        done.Set();
                }))
                {
                    Assert.True(done.Wait(TimeSpan.FromSeconds(5)));
                }

                Assert.True(onAgent);
            }
            finally
            {
                agent.Dispose();
            }
        }

        [Fact]
        public void Timers_RefusingANullArgument_LeaveNothingThatFailsWhenFinalized()
        {
            using (var agent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.Default))
            {
                // Each constructor must throw ArgumentNullException for its null argument.
                Assert.Throws<ArgumentNullException>(() => new AgentTimer(agent, null, TimeSpan.Zero, TimeSpan.Zero, now => { }));
                Assert.Throws<ArgumentNullException>(() => new MultiTimer<object>(null, MultiTimer<object>.CallbackInvocationMode.Sequential));
                // The half-built timers' finalizers run here; a throw in one ends the process.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        [Fact]
        public void Span_ConvertsLongDurationsWithoutOverflow()
        {
            var span = Span.FromMilliseconds(1000000);
            Assert.Equal(1000000L, span.TotalMilliseconds);
            // The nanosecond total is checked against a long product, so the conversion must hold
            // it without wrapping.
            Assert.Equal(1000000L * Time.OneMillisecondAsNanoseconds, span.TotalNanoseconds);
        }

        [Fact]
        public void ThreadPipe_CarriesItemsAcrossThreadsWithoutLoss()
        {
            const int producers = 4;
            const int perProducer = 20000;
            var pipe = new ThreadPipe<(int Producer, int Sequence)>(16, 2);

            var tasks = Enumerable.Range(0, producers)
                .Select(p => Task.Run(() =>
                {
                    for (var i = 0; i < perProducer; i++)
                        pipe.Send((p, i));
                }))
                .ToArray();

            var next = new int[producers];
            var received = 0;
            var deadline = DateTime.UtcNow.AddSeconds(10);
            // Receive is polled until every item arrives or ten seconds pass, so a lost item fails
            // the count check instead of hanging the test.
            while (received < producers * perProducer && DateTime.UtcNow < deadline)
            {
                foreach (var item in pipe.Receive())
                {
                    // Each producer's items arrive complete and in the order it sent them.
                    Assert.Equal(next[item.Producer], item.Sequence);
                    next[item.Producer]++;
                    received++;
                }
            }

            // WaitAll also brings up any exception thrown by Send in a producer.
            Task.WaitAll(tasks);
            Assert.Equal(producers * perProducer, received);
            // Nothing is left in the pipe after the last receive.
            Assert.False(pipe.HasElements);
        }
    }
}
