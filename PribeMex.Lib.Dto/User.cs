/*
 * Holds a username and a password as plain strings.
 */
namespace PribeMex.Lib.Dto
{
    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
