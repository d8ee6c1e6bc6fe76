using System;
using System.Windows.Threading;
using System.Windows;

namespace CALBETOR.UtilitiesLibrary.Windows
{
    /// <summary>
    /// This class provides different overloadings of Dispatcher marshalling functions. This way methods simply have to marshal to WPFHelperMethods rather
    /// than wrapping the method formatting and parameters.
    /// </summary>
    public static class WPFHelperMethods
    {
        /// <summary>
        /// Perform a method asynchronously using the Dispatcher when a WPF application is running, otherwise run it directly.
        /// </summary>
        /// <param name="method"></param>
        public static void PerformMethodWithDispatcher(Action method)
        {
            // Lets make sure we are on the WPF Dispatcher
            if (System.Windows.Application.Current != null)
            {
                // When an Application exists the call is only queued, so this method returns
                // before method runs and any exception it throws surfaces on the UI thread rather
                // than here. Calls posted at the same priority run in the order they were posted.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, method);
            }
            else
            {
                // Without an Application, method runs synchronously on the calling thread and any
                // exception it throws reaches the caller.
                method();
            }
        }

        /// <summary>
        /// Perform a method asynchronously using the Dispatcher when a WPF application is running, otherwise run it directly.
        /// </summary>
        /// <param name="method"></param>
        public static void PerformMethodWithDispatcher<T>(Action<T> method, T param)
        {
            // Lets make sure we are on the WPF Dispatcher
            if (System.Windows.Application.Current != null)
            {
                // The argument value is fixed when the call is queued; an object it refers to can
                // still change before method runs.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, method, param);
            }
            else
            {
                method(param);
            }
        }

        /// <summary>
        /// Perform a method asynchronously using the Dispatcher when a WPF application is running, otherwise run it directly.
        /// </summary>
        /// <param name="method"></param>
        public static void PerformMethodWithDispatcher<T1, T2>(Action<T1, T2> method, T1 param1, T2 param2)
        {
            // Lets make sure we are on the WPF Dispatcher
            if (System.Windows.Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, method, param1, param2);
            }
            else
            {
                method(param1, param2);
            }
        }

        /// <summary>
        /// Perform a method asynchronously using the Dispatcher when a WPF application is running, otherwise run it directly.
        /// </summary>
        /// <param name="method"></param>
        public static void PerformMethodWithDispatcher<TResult>(Func<TResult> method)
        {
            // Lets make sure we are on the WPF Dispatcher
            if (System.Windows.Application.Current != null)
            {
                // The return value is discarded on both paths, so these Func overloads give the
                // caller no result.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, method);
            }
            else
            {
                method();
            }
        }

        /// <summary>
        /// Perform a method asynchronously using the Dispatcher when a WPF application is running, otherwise run it directly.
        /// </summary>
        /// <param name="method"></param>
        public static void PerformMethodWithDispatcher<T, TResult>(Func<T, TResult> method, T param)
        {
            // Lets make sure we are on the WPF Dispatcher
            if (System.Windows.Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, method, param);
            }
            else
            {
                method(param);
            }
        }
    }
}
