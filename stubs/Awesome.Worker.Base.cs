// Stand-in for Awesome.Worker.Base, the maker's worker base: calls Elapsed on a timer.
namespace Awesome.Worker.Base
{
    using System;
    using System.Threading;
    using Serilog;

    public abstract class BaseWorker : IDisposable
    {
        private readonly string _name;
        private readonly TimeSpan _interval;
        private readonly Timer _timer;

        protected BaseWorker(string name, TimeSpan interval, ILogger logger)
        {
            _name = name;
            _interval = interval;
            Logger = logger;
            _timer = new Timer(OnTimer);
        }

        protected ILogger Logger { get; }

        public void Start() => _timer.Change(_interval, _interval);

        public abstract void Elapsed();

        private void OnTimer(object state)
        {
            try
            {
                Elapsed();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Ошибка в работе {Worker}: {ErMsg}", _name, e.Message);
            }
        }

        public void Dispose() => _timer.Dispose();
    }
}
