/*
 * Collects formatted log lines from any thread into one static unbounded channel. A single
 * background task, started by the static constructor, drains that channel to the console with
 * 24-bit ANSI colour and to a log file per day. All instances share the channel, the config and
 * the minimum level, so SetConfig must run before the first enabled Log call, because both Log and
 * the processor read _config directly. ShutdownAsync completes the channel and waits until the
 * remaining lines are written.
 */
using System;
using System.IO;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

public class ChannelLogger : ILogger, IDisposable
{
    private readonly string _categoryName;
    /// <summary>
    /// Static, so every logger instance feeds the same queue: many writers, one reader.
    /// </summary>
    private static readonly Channel<ChannelLog> _logChannel;
    private static readonly Task _processorTask;
    private static readonly object _initLock = new object();
    private static bool _initialized = false;
    private static LogXnetConfig _config;
    /// <summary>
    /// Stays at Debug until SetConfig or SetLogLevel replaces it.
    /// </summary>
    private static LogLevel _currentLogLevel = LogLevel.Debug;

    static ChannelLogger()
    {
        // Because the channel is unbounded, TryWrite fails only after the writer is completed.
        // SingleReader matches the one processor task.
        _logChannel = Channel.CreateUnbounded<ChannelLog>(new UnboundedChannelOptions
        {
            SingleReader = true,
            SingleWriter = false
        });

        // Start the background processor
        _processorTask = Task.Run(ProcessLogMessagesAsync);
    }

    public ChannelLogger(string categoryName)
    {
        _categoryName = categoryName;
        if (!_initialized)
        {
            lock (_initLock)
            {
                if (!_initialized)
                {
                    _initialized = true;
                }
            }
        }
    }

    public IDisposable BeginScope<TState>(TState state) => null!;

    public bool IsEnabled(LogLevel logLevel)
    {        
        // Example: with the level at Warning (3), Information (2) is filtered out and Error (4)
        // passes.
        return logLevel >= _currentLogLevel;
    }

    public void Log<TState>(LogLevel logLevel,
                            EventId eventId,
                            TState state,
                            Exception? exception,
                            Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel)) return;

        var message = formatter(state, exception);

        // Captured on the calling thread, so it records when Log was called, not when the line
        // reached the file.
        string timeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        string logLine = string.Empty;

        // Prefix order is [time][thread id][label] followed by the message.
        if (_config.TimeStampEnable)
            logLine += $"[{timeStamp}]";
        if (_config.ThreadIdEnable)
            logLine += $"[{Environment.CurrentManagedThreadId}]";

        logLine += $"[{eventId.Name}] {message}";

        // The colour comes from the first LogDefine whose label matches the event name, ignoring
        // case. With no match it is an empty string, which means no colour.
        ChannelLog cl = new()
        {
            message = logLine,
            rgb = _config.LogDefines.Find(x => x.LogLabel.ToLower() == eventId.Name.ToLower())?.ForeColorRGB ?? ""
        };

        // The return value is ignored, so lines logged after ShutdownAsync are dropped.
        _logChannel.Writer.TryWrite(cl);
    }

    private static async Task ProcessLogMessagesAsync()
    {
        DateTime currentDate = DateTime.Now.Date;
        StreamWriter? writer = null;

        await foreach (var msg in _logChannel.Reader.ReadAllAsync())
        {
            // Rotate file if date changed
            DateTime logDate = DateTime.Now.Date;

            // The file opens on the first message and again when the local date has changed.
            // Rotation happens only when a message arrives, and the file is opened even when
            // FileOutputEnable is false.
            if (currentDate != logDate || writer == null)
            {
                writer?.Dispose();

                string folderPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!;
                // Month is unpadded, so March goes to folder "3", not "03". Paths are relative to
                // the running assembly's folder.
                string logDir = $"{folderPath}/{_config.OutputFilePath}/{logDate.Year}/{logDate.Month}/";
                Directory.CreateDirectory(logDir);

                string logFile = Path.Combine(logDir, logDate.ToString("yyyy-MM-dd") + ".log");

                // Append keeps earlier lines from the same day across restarts. ReadWrite sharing
                // lets other processes read the file while it is open, and AutoFlush pushes each
                // line to disk at once.
                writer = new StreamWriter(new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    AutoFlush = true
                };

                currentDate = logDate;
            }

            if (_config.ConsoleEnable)
            {

                // Optionally write to console with color
                if (!string.IsNullOrEmpty(msg.rgb))
                {
                    try
                    {
                        // A value with "#" is parsed as an HTML colour and rewritten in place, so
                        // "#FF0000" becomes "255;0;0". Other values must already be in "R;G;B"
                        // form.
                        if (msg.rgb.Contains("#"))
                        {
                            var color = System.Drawing.ColorTranslator.FromHtml(msg.rgb);
                            msg.rgb = $"{color.R};{color.G};{color.B}";
                        }
                        // ESC[38;2;R;G;Bm sets a truecolour foreground. Any parse error skips the
                        // colour and the line is still printed.
                        Console.Write($"\u001b[38;2;{msg.rgb}m");
                    }
                    catch (Exception) { }
                }

                Console.WriteLine(msg.message);
                // Resets attributes after every line so the colour does not bleed into later
                // output.
                Console.Write("\u001b[0m");
            }


            if (_config.FileOutputEnable)
            {
                await writer.WriteLineAsync(msg.message);
            }
        }

        // Reached only once the channel is completed and empty.
        writer?.Dispose();
    }

    /// <summary>
    /// Complete throws if the writer is already completed, so this should run once.
    /// </summary>
    public static async Task ShutdownAsync()
    {
        _logChannel.Writer.Complete();
        await _processorTask;
    }

    public void Dispose() { }

    /// <summary>
    /// A level name that does not parse leaves the previous level in place. The parse is
    /// case-sensitive and also accepts numeric strings such as "3".
    /// </summary>
    public static void SetConfig(LogXnetConfig config)
    {
        _config = config;
        if (Enum.TryParse<LogLevel>(_config.LogLevel, out LogLevel logLevel))
        {
            _currentLogLevel = logLevel;
        }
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
        _currentLogLevel = level;
    }


    /// <summary>
    /// One queued entry: the finished line and its colour spec.
    /// </summary>
    public class ChannelLog
    {
        public string message { get; set; } = string.Empty;
        public string rgb { get; set; } = string.Empty;
    }
}
