/*
 * Checks that DispatcherUtil.DoEvents runs work queued on the current thread's dispatcher before
 * it returns.
 */
using System;
using System.Windows.Threading;
using CALBETOR.UtilitiesLibrary.Windows;
using Xunit;

namespace CALBETOR.UtilitiesLibrary.Tests.Windows
{
    /// <summary>
    /// DoEvents on the test thread's own dispatcher.
    /// </summary>
    public class DispatcherUtilTests
    {
        [Fact]
        public void DoEvents_RunsQueuedWork()
        {
            bool ran = false;
            // CurrentDispatcher creates a dispatcher for the test thread if it has none.
            // BeginInvoke only queues the action, so ran stays false until DoEvents processes the
            // queue.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ran = true));

            DispatcherUtil.DoEvents();

            Assert.True(ran);
        }
    }
}
