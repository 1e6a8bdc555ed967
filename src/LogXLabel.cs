/// <summary>
/// Log labels in thousand-wide bands: debug channels first, then information, warning, error,
/// critical, fatal.
/// </summary>
public enum LogXLabel
{
    DEFAULT = 0,

    Debug = 1000,
    DB = 1100,
    HTTP = 1200,
    CONTROLLER = 1250,
    SOCKET = 1300,

    Information = 2000,
    INFO = 2010,

    Warning = 3000,

    Error = 4000,

    Exception = 4100,

    Critical = 5000,

    Fatal = 5001
}
