// Stand-in for Silverlight's System.Windows.Threading.Dispatcher: one queue for the whole program, which
// the host (an example or a test) pumps with Pump, as the browser's message loop would.
using System.Collections.Generic;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private static readonly Dispatcher _current = new Dispatcher();
        private readonly Queue<Action> _queue = new Queue<Action>();

        /// <summary>The one dispatcher of this stand-in.</summary>
        public static Dispatcher Current
        {
            get { return _current; }
        }

        public bool CheckAccess()
        {
            return true;
        }

        public void BeginInvoke(Action a)
        {
            lock (_queue)
            {
                _queue.Enqueue(a);
            }
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            BeginInvoke(() => d.DynamicInvoke(args));
        }

        /// <summary>
        /// Runs the queued work, including what that work queues, until the queue is empty; returns how
        /// many actions ran. The stand-in's own member: the host calls it where the browser would run its loop.
        /// </summary>
        public int Pump()
        {
            int count = 0;
            while (true)
            {
                Action next;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        return count;
                    }
                    next = _queue.Dequeue();
                }
                next();
                count++;
            }
        }
    }
}
