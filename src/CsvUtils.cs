using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;
using System.Text;

public static class CsvUtils
{
    /// <summary>
    /// Convert List to csv byte
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="data"></param>
    /// <returns></returns>
    public static async Task<byte[]> ExportToCsvByteArray<T>(this IEnumerable<T> data) where T : class
    {
        using var memoryStream = new MemoryStream();
        using (var streamWriter = new StreamWriter(memoryStream, Encoding.UTF8))
        using (var csvWriter = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture)))
        {
            await csvWriter.WriteRecordsAsync(data);

            // Ensure the stream is flushed before returning the byte array
            await streamWriter.FlushAsync();
            memoryStream.Position = 0; // Reset the memory stream position after writing
            return memoryStream.ToArray();
        }
    }

}
