/*
 * Static front end that sends label-tagged messages to ChannelLogger through a logging factory
 * built in the static constructor. ReadConfig loads JSON settings, rejects unknown level names,
 * passes the config to ChannelLogger and can start a background sweep of old log files. WriteLine
 * maps each label to a LogLevel through LogDefines and logs nothing until a config has loaded.
 * Shutdown disposes the factory, which disposes the provider and waits for the queue to flush.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

public static class LogXnet
{
    private static ILoggerFactory _factory;
    private static ILogger _logger;
    private static LogXnetConfig _config { get; set; }

    /// <summary>
    /// Set true after a read that throws nothing, even when the JSON is "null" and no config is
    /// applied. A failed call leaves the earlier value.
    /// </summary>
    public static bool ConfigLoad { get; private set; } = false;

    static LogXnet()
    {
        // The logger exists before any config, but WriteLine drops messages until ReadConfig
        // succeeds.
        Initialize();
    }

    public static bool ReadConfig(string configPath)
    {
        try
        {
            // Read and parse errors are caught below. WriteLine(ex) shows them only if an earlier
            // config is already loaded.
            string jsonConfig = File.ReadAllText(configPath);
            LogXnetConfig? config = JsonSerializer.Deserialize<LogXnetConfig>(jsonConfig);
            if (config != null)
            {
                // Enum.Parse throws on an unknown level name, so ReadConfig returns false before
                // _config is set and SetConfig runs.
                Enum.Parse<LogLevel>(config.LogLevel);
                _config = config;
                SetConfig(_config);

                if (_config.AutoRemoveEnable)
                {
                    // Runs in the background and stops once AutoRemoveEnable reads false.
                    Task.Run(FileAutoRemove);
                    WriteLine($"Auto log remove enable: Keeping {_config.AutoRemoveIntervalDay} day.", LogXLabel.INFO);
                }
                else
                {
                    WriteLine("Auto log remove disnable", LogXLabel.Warning);
                }
            }

            ConfigLoad = true;
        }
        catch (Exception ex)
        {
            WriteLine(ex);
        }

        return ConfigLoad;
    }

    private static void Initialize()
    {
        // The factory minimum is Debug, so Trace entries are filtered before ChannelLogger sees
        // them, whatever its own level is.
        _factory = LoggerFactory.Create(builder => builder.ClearProviders()
            .SetMinimumLevel(LogLevel.Debug));
        // Added to the factory itself, so disposing the factory disposes the provider and drains the log.
        _factory.AddProvider(new ChannelLoggerProvider());

        _logger = _factory.CreateLogger("Global");
    }

    /// <summary>
    /// Basic logging
    /// </summary>
    /// <param name="message"></param>
    /// <param name="logLabel"></param>
    public static void WriteLine(string message, string logLabel)
    {
        // Lookup example: label "info" matches a LogDefine labelled "INFO" with level
        // "Information", so LogInformation is used. An unknown label, or a level that does not
        // parse, falls to the Critical "DEFAULT" branch.
        if (_config != null)
        {
            // Parse Log Level
            if (Enum.TryParse<LogLevel>(_config.LogDefines.Find(x => (x.LogLabel.ToLower() ?? "") == (logLabel.ToLower() ?? ""))?.LogLevel, out LogLevel level))
            {
                // A parsed level of None, or an undefined number, matches no case, and nothing is
                // logged.
                switch (level)
                {
                    case LogLevel.Trace:
                        // The label becomes EventId.Name, which ChannelLogger prints and uses for
                        // the colour lookup. The id 1000 is the same for every entry.
                        _logger?.LogTrace(new EventId(1000, logLabel ?? ""), message);
                        break;
                    case LogLevel.Debug:
                        _logger?.LogDebug(new EventId(1000, logLabel ?? ""), message);
                        break;
                    case LogLevel.Information:
                        _logger?.LogInformation(new EventId(1000, logLabel ?? ""), message);
                        break;
                    case LogLevel.Warning:
                        _logger?.LogWarning(new EventId(1000, logLabel ?? ""), message);
                        break;
                    case LogLevel.Error:
                        _logger?.LogError(new EventId(1000, logLabel ?? ""), message);
                        break;
                    case LogLevel.Critical:
                        _logger?.LogCritical(new EventId(1000, logLabel ?? ""), message);
                        break;
                }
            }
            else
            {
                // Critical passes every minimum level except None. Its colour comes from a
                // "DEFAULT" LogDefine, if there is one.
                _logger?.LogCritical(new EventId(1000, "DEFAULT"), message);
            }
        }

    }

    public static void WriteLine(string message, LogXLabel logLabel = LogXLabel.DEFAULT)
    {
        // An enum value becomes its member name, so LogXLabel.INFO is looked up as "INFO".
        WriteLine(message, logLabel.ToString());
    }

    public static void WriteLine(Exception ex)
    {

        // Only the exception message is logged; the stack trace and inner exceptions are not.
        WriteLine(ex.Message, LogXLabel.Exception.ToString());
    }


    /// <summary>
    /// LogLevel Enum 
    /// 
    ///     Trace = 0,
    ///     Debug = 1,
    ///     Information = 2,
    ///     Warning = 3,
    ///     Error = 4,
    ///     Critical = 5,
    ///     None = 6    
    /// </summary>
    /// <param name="level"></param>
    public static void SetLogLevel(LogLevel level)
    {
        // Changes the level shared by all ChannelLogger instances. A later ReadConfig replaces it
        // with the configured level.
        ChannelLogger.SetLogLevel(level);
    }

    /// <summary>
    /// Set log config on ChannelLogger Service
    /// </summary>
    /// <param name="config"></param>
    private static void SetConfig(LogXnetConfig config)
    {
        ChannelLogger.SetConfig(config);
    }

    /// <summary>
    /// Remove outdated files
    /// </summary>
    /// <returns></returns>
    private static async Task FileAutoRemove()
    {
        // The flag is checked once per pass, so clearing it on the loaded config stops the loop
        // within about a minute.
        while (true)
        {
            if (!_config.AutoRemoveEnable) break;
            string folderPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!;
            string logDir = $"{folderPath}/{_config.OutputFilePath}";
            Directory.CreateDirectory(logDir);
            string[] files = Directory.GetFiles(logDir, "", SearchOption.AllDirectories);
            foreach (var f in files)
            {
                string fileName = Path.GetFileNameWithoutExtension(f);
                // With AutoRemoveIntervalDay = 30, the file 2024-01-01.log is removed from
                // 2024-01-31 at 00:00 onward.
                // A file whose name is not a date is kept.
                if (DateTime.TryParse(fileName, out DateTime fileDate) && DateTime.Now - fileDate >= TimeSpan.FromDays(_config.AutoRemoveIntervalDay))
                {
                    File.Delete(f);
                    // Each deletion is logged under the Warning label.
                    WriteLine($"Remove Log: {fileName}.log", LogXLabel.Warning);
                }
            }

            // One-minute pause between sweeps.
            await Task.Delay(new TimeSpan(0, 1, 0));
        }
    }


    /// <summary>
    /// 應用程式結束前呼叫
    /// </summary>
    public static void Shutdown()
    {
        // Disposal reaches ChannelLoggerProvider.Dispose, which blocks until every queued line is
        // written.
        _factory?.Dispose();
    }
}
