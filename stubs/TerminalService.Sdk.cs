// Stand-in for TerminalService.Sdk, the maker's terminal service that relays tasks between terminals: an in-process relay.
namespace TerminalService.Sdk.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Serilog;

    public class TerminalTask
    {
        public string TaskType { get; set; }

        public string Data { get; set; }
    }

    public interface ITerminalService
    {
        IObservable<TerminalTask> TasksReceived { get; }

        Task CreateTaskAsync(Guid terminalId, string componentKey, string taskType, object data, bool useRetry);
    }

    public interface IDeviceService
    {
        Guid TryGetDeviceGuid();
    }

    public class TerminalServiceClient : ITerminalService, IDeviceService
    {
        private static readonly List<TerminalServiceClient> Relay = new List<TerminalServiceClient>();

        private readonly Subject<TerminalTask> _tasksReceived = new Subject<TerminalTask>();
        private readonly Guid _terminalId;
        private readonly string _componentKey;
        private readonly ILogger _logger;

        public TerminalServiceClient(Guid terminalId, string componentKey, ILogger logger)
        {
            _terminalId = terminalId;
            _componentKey = componentKey;
            _logger = logger;
            lock (Relay)
            {
                Relay.Add(this);
            }
        }

        public IObservable<TerminalTask> TasksReceived => _tasksReceived;

        public Guid TryGetDeviceGuid() => _terminalId;

        public Task CreateTaskAsync(Guid terminalId, string componentKey, string taskType, object data, bool useRetry)
        {
            var task = new TerminalTask { TaskType = taskType, Data = JsonConvert.SerializeObject(data) };
            _logger.Information("Задача {TaskType} отправлена на {TerminalId}/{ComponentKey}", taskType, terminalId, componentKey);
            List<TerminalServiceClient> receivers;
            lock (Relay)
            {
                receivers = Relay.FindAll(c => c._terminalId == terminalId && c._componentKey == componentKey);
            }

            receivers.ForEach(c => c._tasksReceived.OnNext(task));
            return Task.CompletedTask;
        }
    }
}
