/*
 * Byte-backed user roles, with numeric gaps between groups, and account states.
 */
namespace ObroLor.Core.Model.Auth
{
    public enum UserRole : byte
    {
        None = 0,
        Ananymous = 1,
        User = 10,
        Admin = 11,
        SuperUser = 20,
    }

    public enum UserState : byte
    {
        Inactive = 0,
        Active = 1,
        Block = 2
    }
}
