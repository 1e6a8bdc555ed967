/*
 * Result codes: 0 none, 1 success, then bands of failures: 1000s common, 2000s registration, 2100s
 * login, 2200s logout.
 */
namespace ObroLor.Core
{
    public enum ERROR_CODE
    {
        EC_NONE = 0,
        EC_OK = 1,
        //==== Common
        EC_DEFAULT_ERROR = 1000,
        EC_DATABASE_ERROR = 1001,

        //==== Auth
        EC_USER_REGISTER_FAILED = 2000,
        EC_USER_REGISTER_EXIST = 2001,
        EC_USER_REGISTER_CONFIRM_PASSWORD_ERROR = 2002,

        /// <summary>
        /// In each auth band, the round value is the generic failure and the values after it name
        /// specific causes.
        /// </summary>
        EC_USER_LOGIN_FAILED = 2100,
        EC_USER_LOGIN_NOT_EXIST = 2101,
        EC_USER_LOGIN_INVALID_PASSWORD = 2102,
        EC_USER_LOGIN_INAVTIVE = 2103,
        EC_USER_LOGIN_BLOCKED = 2104,

        EC_USER_LOGOUT_FAILED = 2200,
    }
}
