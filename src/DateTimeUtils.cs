using System;

public static class DateTimeUtils
{
    /// <summary>
    /// UNIX utc time ex: 1753955015
    /// </summary>
    public static long ToUnixTime(this DateTime dateTime)
    {
        // Convert the DateTime to UTC if it's not already
        DateTimeOffset dateTimeOffset = new DateTimeOffset(dateTime.ToUniversalTime());

        // Convert to Unix time (seconds)
        return dateTimeOffset.ToUnixTimeSeconds();
    }
}
