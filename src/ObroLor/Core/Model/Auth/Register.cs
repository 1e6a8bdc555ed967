/*
 * Request and response bodies for registration. The response starts with EC_USER_REGISTER_FAILED,
 * so it reads as a failure unless the code sets another code.
 */
using System.ComponentModel.DataAnnotations;

namespace ObroLor.Core.Model.Auth
{

    public class Register
    {
        [Required] public string UserID { get; set; } = string.Empty;
        [Required] public string Password { get; set; } = string.Empty;
        [Required] public string PasswordConfirm { get; set; } = string.Empty;
        /// <summary>
        /// A non-nullable enum is never null, so this field gets User when omitted.
        /// </summary>
        [Required] public UserRole Role { get; set; } = UserRole.User;
    }

    public class RegisterResponse
    {
        public string? UserID { get; set; }
        public UserRole Role { get; set; }
        public string? RoleName { get; set; }
        public ERROR_CODE? EC { set; get; } = ERROR_CODE.EC_USER_REGISTER_FAILED;
    }


}
