/*
 * Log categories; the custom level numbers equal 10000 plus the DB, HTTP and SOCKET values.
 */
namespace ObroLor.Core.Log4net
{
    public enum LogType
    {
        Info,
        Warn,
        Error,
        Debug,
        Fatal,
        DB = 10,
        HTTP = 20,
        SOCKET = 21,
    }
}
