using System;

public static class DBUtils
{

    /// <summary>
    /// Convert DB config to database connection URL 
    /// </summary>
    /// <param name="dbConfig"></param>
    /// <returns></returns>
    public static string ConvertToConnectionString(this ObroLor.Core.Config.Model.DataBase dbConfig)
    {
        return $"server={dbConfig.IP},{dbConfig.Port}; " +
               $"user id={dbConfig.UserID}; " +
               $"password={dbConfig.Password}; " +
               $"database={dbConfig.DBName}; " +
               $"TrustServerCertificate=False;";
    }
}
