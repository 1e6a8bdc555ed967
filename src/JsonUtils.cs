using System;
using Newtonsoft.Json;

/// <summary>
/// Each helper catches every exception, logs it, and returns a fallback, so callers must check for
/// empty or null results instead of catching.
/// </summary>
public static class JsonUtils
{
    /// <summary>
    /// T객체→Json문자열
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static string ToJson<T>(this T obj)
    {
        // Returned unchanged when serialization throws, so an empty string signals failure.
        string result = string.Empty;
        try
        {
            result = JsonConvert.SerializeObject(obj, Formatting.Indented);
        }
        catch (Exception ex)
        {
            LogXnet.WriteLine("JsonUtils.ToJson()", LogXLabel.Error);
            LogXnet.WriteLine(ex);
        }

        return result;
    }

    /// <summary>
    /// Json문자열→T객체
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="json"></param>
    /// <returns></returns>
    public static T? ToObject<T>(this string json) where T : class, new()
    {
        // Stays null on a parse failure and also when the text is the JSON literal null.
        T? result = default;
        try
        {
            result = JsonConvert.DeserializeObject<T>(json);
        }
        catch (Exception ex)
        {
            LogXnet.WriteLine("JsonUtils.ToObject()", LogXLabel.Error);
            LogXnet.WriteLine(ex);
        }

        return result;
    }

    /// <summary>
    /// 객체 딥카피(조작 분리)하는 메서드
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static T? DeepCopy<T>(this T obj) where T : class, new()
    {
        // A failed serialization yields an empty string, so the copy comes back null rather than
        // throwing.
        string json = obj.ToJson();
        return json.ToObject<T>();
    }
}
