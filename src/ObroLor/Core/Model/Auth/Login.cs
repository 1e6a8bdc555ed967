/*
 * Request and response bodies for login and logout. [Required] fields fail model validation when
 * null or empty. Responses report the outcome through a nullable error code.
 */
using System.ComponentModel.DataAnnotations;

namespace ObroLor.Core.Model.Auth
{
    public class Login
    {
        [Required]
        public string? UserID { get; set; }

        [Required]
        public string? Password { get; set; }
    }

    public class LoginResponse
    {
        public string? UserID { get; set; }
        public UserRole Role { get; set; }
        public string? RoleName { get; set; }
        public string? AccessToken { get; set; }
        public long AccessTokenExpired { get; set; }
        public string? RefreshToken { get; set; }
        /// <summary>
        /// Null unless the code sets a result.
        /// </summary>
        public ERROR_CODE? EC { set; get; } 
    }

    public class Logout
    {
        [Required]
        public string? UserID { get; set; }
    }

    public class LogoutResponse
    {
        public string? UserID { get; set; }
        /// <summary>
        /// Null unless the code sets a result.
        /// </summary>
        public ERROR_CODE? EC { get; set; }
    }
    
    


}
