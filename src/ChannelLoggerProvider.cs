/*
 * Creates ChannelLoggers and, when disposed, blocks until the shared log queue has drained.
 */
using Microsoft.Extensions.Logging;

public class ChannelLoggerProvider : ILoggerProvider
{
    public ILogger CreateLogger(string categoryName) => new ChannelLogger(categoryName);
    public void Dispose() => ChannelLogger.ShutdownAsync().Wait();
}
