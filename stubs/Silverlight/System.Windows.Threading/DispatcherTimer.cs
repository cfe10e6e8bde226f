// Stand-in for Silverlight's System.Windows.Threading.DispatcherTimer: once Interval has passed after Start
// (and after each tick), a Tick is queued on the dispatcher, which the host pumps; Stop cancels what is
// pending.
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        private Timer _timer;
        private int _generation;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            IsEnabled = true;
            Arm();
        }

        public void Stop()
        {
            IsEnabled = false;
            _generation++;
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void Arm()
        {
            int generation = _generation;
            _timer = new Timer(state => Dispatcher.Current.BeginInvoke(() => OnTick(generation)), null, Interval, Timeout.InfiniteTimeSpan);
        }

        private void OnTick(int generation)
        {
            if (!IsEnabled || generation != _generation)
            {
                return;
            }
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
            if (IsEnabled && generation == _generation)
            {
                Arm();
            }
        }
    }
}
