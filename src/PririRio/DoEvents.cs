/*
 * Runs a nested dispatcher loop so that pending higher-priority work, such as a repaint, is
 * processed before the caller continues on the UI thread.
 */
using System;
using System.Windows.Threading;

namespace PririRio {
    public class DoEvents {
        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);
        public static void Go() {
            DispatcherFrame frame = new DispatcherFrame();
            // At Background priority, ExitFrame runs only after higher-priority queued work has
            // run, and then ends the loop started by PushFrame.
            var exitOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, frame);
            Dispatcher.PushFrame(frame);
            if (exitOperation.Status != DispatcherOperationStatus.Completed) {
                exitOperation.Abort();
            }
        }
        private static Object ExitFrame(Object state) {
            DispatcherFrame frame = state as DispatcherFrame;
            frame.Continue = false;
            return null;
        }
    }
}
