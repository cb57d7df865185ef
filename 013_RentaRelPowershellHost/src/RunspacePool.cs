/*
 * Pools RunspaceController objects for reuse while holding them only through weak references, so
 * idle ones can still be garbage collected. GetRunspace hands out the oldest returned controller
 * that is still alive, or builds a new one; ReturnRunspace queues a controller again.
 */
using System;
using System.Collections.Generic;

namespace RentaRel.PowershellHost
{
    internal static class RunspacePool
    {
        private static Queue<WeakReference<RunspaceController>> _available = new Queue<WeakReference<RunspaceController>>();

        public static RunspaceController GetRunspace()
        {
            lock (_available)
            {
                // Entries whose target was already collected are dequeued and dropped until a live
                // one turns up.
                while (_available.Count > 0)
                {
                    var ws = _available.Dequeue();
                    RunspaceController result;

                    if (ws.TryGetTarget(out result))
                    {
                        return result;
                    }
                }
            }

            // Reached when the queue is empty or every entry was collected.
            return new RunspaceController();
        }

        public static void ReturnRunspace(RunspaceController runspace)
        {
            lock (_available)
            {
                _available.Enqueue(new WeakReference<RunspaceController>(runspace));
            }
        }
    }
}
