// Stand-in for Plugin.Sdk, the maker's plug-in SDK: configuration in a JSON file, constants, workers, logging and the WPF theme.
namespace Plugin.Sdk.Services
{
    using System;
    using System.IO;
    using LazyCache;
    using Newtonsoft.Json;
    using Plugin.Sdk.Models;
    using Serilog;
    using TerminalService.Sdk.Interfaces;

    public abstract class RemoteConfigurationService<T>
        where T : class
    {
        private readonly TimeSpan _cacheExpiration = TimeSpan.FromSeconds(5);
        private readonly GeneralTerminalInfo _generalTerminal;
        private readonly IAppCache _appCache;

        protected RemoteConfigurationService(
            ITerminalService terminalService,
            GeneralTerminalInfo generalTerminal,
            IAppCache appCache,
            ILogger logger)
        {
            _generalTerminal = generalTerminal;
            _appCache = appCache;
        }

        protected abstract string ConfigFileName { get; }

        private string ConfigPath => Path.Combine(_generalTerminal.ConfigsDirectory, ConfigFileName);

        public T Get() => _appCache.GetOrAdd(
            ConfigPath,
            () => File.Exists(ConfigPath) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(ConfigPath)) : GetDefaultConfig(),
            _cacheExpiration);

        public virtual void Save(T config)
        {
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(config, Formatting.Indented));
            _appCache.Add(ConfigPath, config, _cacheExpiration);
        }

        protected abstract T GetDefaultConfig();
    }
}

namespace Plugin.Sdk.Models
{
    using System;

    public class GeneralTerminalInfo
    {
        public Guid TerminalId { get; set; }

        public string ConfigsDirectory { get; set; }
    }
}

namespace Plugin.Sdk.Interfaces
{
    using System;

    public interface IGeneralConstantsService
    {
        int PluginLicenseModuleId { get; }

        string IikoUserPin { get; }

        string ReleaseVersion { get; }

        string SentryDsn { get; }

        string ElkUrl { get; }

        string ProjectName { get; }

        string ReleaseType { get; }

        string AppMetricaToken { get; }

        string ComponentKey { get; }

        string ComponentToken { get; }

        bool MqConnection { get; }

        int ConectionInterval { get; }
    }

    public interface IWorker : IDisposable
    {
    }
}

namespace Plugin.Sdk.Attributes
{
    using System;

    public sealed class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Extensions
{
    using Serilog;

    public static class LoggerExtensions
    {
        public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("WithoutSentry", true);
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    using System.Windows;
    using System.Windows.Media;

    public abstract class ResourceService
    {
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        protected abstract bool IsDarkTheme { get; }

        protected void Load()
        {
            Resources["Background"] = new SolidColorBrush(IsDarkTheme ? Colors.Black : Colors.White);
            Resources["Foreground"] = new SolidColorBrush(IsDarkTheme ? Colors.White : Colors.Black);
        }
    }
}
