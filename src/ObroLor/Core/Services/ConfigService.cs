/*
 * Reads a JSON file into a static property shared by every ConfigService<T> of the same T.
 * OpenConfig must run first; until then GetConfig returns null.
 */
using Newtonsoft.Json;
using ObroLor.Core.Config;

namespace ObroLor.Core.Services
{
    public class ConfigService<T> where T : WebCommonConfig
    {
        public static T? Config { get; set; }

        public bool OpenConfig(string path)
        {
            // Errors go to the console, not to LogXnet, and make the method return false.
            bool isLoadOk = true;
            try
            {
                #region Init Config

                string jsonFromFile = File.ReadAllText(path);
                // A file containing "null" sets Config to null and still returns true. A failed
                // read or parse leaves the earlier Config.
                Config = JsonConvert.DeserializeObject<T>(jsonFromFile);

                #endregion
            }
            catch (Exception ex)
            {
                Console.WriteLine("Config Init Error");
                Console.WriteLine(ex.Message);
                isLoadOk = false;
            }
            return isLoadOk;
        }

        public T? GetConfig()
        {
            return Config;
        }
    }
}
