/*
 * Runs actions one at a time under a lock and drops any call that a newer call has overtaken. Each
 * call takes a ticket from an atomic counter. Once it holds the lock, it runs only if no later
 * ticket was taken in the meantime.
 */
namespace Plugin.App.Services
{
    using System;
    using System.Threading;
    using Serilog;

    public class SyncLastCallExecutor
    {
        private readonly object _lock = new object();
        private readonly ILogger _logger;
        private readonly string _name;
        private long _lastCall;

        public SyncLastCallExecutor(ILogger logger, string name)
        {
            _logger = logger;
            _name = name;
        }

        public void Execute(Action action, string label)
        {
            var call = Interlocked.Increment(ref _lastCall);
            lock (_lock)
            {
                // Example: A holds the lock while B takes ticket 2 and C takes ticket 3. When the
                // lock frees, B sees 3, not 2, and returns silently. C then runs.
                if (call != Interlocked.Read(ref _lastCall))
                {
                    return;
                }

                try
                {
                    action();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "{Name}: ошибка при выполнении {Label}: {ErMsg}", _name, label, e.Message);
                }
            }
        }
    }
}
