/*
 * JSON-bound settings shared by reference between LogXnet and ChannelLogger; keys missing from the
 * file keep these defaults. LogDefines link each label to a level name and an optional colour.
 */
using System.Collections.Generic;

public class LogXnetConfig
{
    public bool ConsoleEnable { get; set; } = true;
    public bool FileOutputEnable { get; set; } = true;
    public bool TimeStampEnable { get; set; } = true;
    public bool ThreadIdEnable { get; set; } = true;
    public bool AutoRemoveEnable { get; set; } = true;
    public string OutputFilePath { get; set; } = string.Empty;
    public string TimeStampForamt { get; set; } = "yyyy-MM-dd HH:mm:ss.fff";
    public int AutoRemoveIntervalDay { get; set; } = 30;
    /// <summary>
    /// Must be a LogLevel member name; ReadConfig rejects anything else.
    /// </summary>
    public string LogLevel { get; set; } = "Information";
    public List<LogDefine> LogDefines { get; set; } = new();


    public class LogDefine
    {
        public string LogLevel { get; set; } = string.Empty;
        public string LogLabel { get; set; } = string.Empty;
        /// <summary>
        /// Either "#RRGGBB" or "R;G;B"; left empty means no colour.
        /// </summary>
        public string ForeColorRGB { get; set; } = string.Empty;
    } 
}
