using System;
using System.Security;
using System.Security.Permissions;
using System.Windows.Threading;

namespace CALBETOR.UtilitiesLibrary.Windows
{
    /// <summary>
    /// from http://msdn.microsoft.com/en-us/magazine/cc163328.aspx
    /// Intended to allow for some debugging on WPF programs.  Allows the program to continue to run events while breaking at a specific location in the code.
    /// </summary>
    public static class DispatcherUtil
    {
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();

            // ExitFrame is queued at Background priority, below input and render work, so the
            // nested loop below runs all pending work of higher priority before it stops;
            // PushFrame blocks until then.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);

            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }
    }
}
