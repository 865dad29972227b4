/*
 * Turns the context stream into JSON for the window. The current context is emitted first, then
 * each change. Each value is serialized and applied on the UI dispatcher, where ContextJson is set
 * and ContextUpdated is raised.
 */
namespace Plugin.App.Wpf.ViewModels
{
    using System;
    using System.Reactive.Linq;
    using System.Windows.Threading;
    using Newtonsoft.Json;
    using Plugin.App.Interfaces;

    public class GuestScreenViewModel
    {
        private readonly IDisposable _subscription;

        public GuestScreenViewModel(IContextService contextService, Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            // StartWith captures the context at construction time, so the page gets a state before
            // any change arrives.
            _subscription = contextService.ContextChanged
                .StartWith(contextService.GuestScreenContext)
                .Select(JsonConvert.SerializeObject)
                .Subscribe(json => Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ContextJson = json;
                    ContextUpdated?.Invoke();
                })));
        }

        public event Action ContextUpdated;

        public Dispatcher Dispatcher { get; }

        public string ContextJson { get; private set; }

        /// <summary>
        /// Updates are stopped first. The shutdown then ends the Dispatcher.Run loop of the thread
        /// that owns this dispatcher.
        /// </summary>
        public void Close()
        {
            _subscription.Dispose();
            Dispatcher.InvokeShutdown();
        }
    }
}
