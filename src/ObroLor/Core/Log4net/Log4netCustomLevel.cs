/*
 * Creates three custom log4net levels, named after LogType members, and registers them by name in
 * a repository's level map.
 */
namespace ObroLor.Core.Log4net
{
    public static class Log4netCustomLevel
    {
        public static readonly log4net.Core.Level DB = new log4net.Core.Level(10010, nameof(LogType.DB));
        public static readonly log4net.Core.Level HTTP = new log4net.Core.Level(10020, nameof(LogType.HTTP));
        public static readonly log4net.Core.Level SOCKET = new log4net.Core.Level(10021, nameof(LogType.SOCKET));

        public static void SetCustomLevel(log4net.Repository.ILoggerRepository repo)
        {
            // Each repository needs this call before these level names resolve there.
            repo.LevelMap.Add(DB);
            repo.LevelMap.Add(HTTP);
            repo.LevelMap.Add(SOCKET);
        }

    }
}
