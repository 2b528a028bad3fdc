/*
 * Shapes for the login exchange: LoginRequest is serialized as the body of the re-login POST, and
 * ApiResponseModel receives the reply, read case-insensitively, with the token in Data.
 */
using System.Text.Json.Serialization;

namespace ElbeDex.CallerId.Models
{
    public class LoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class UserModel
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Unlike its siblings this name is lower-camel; the case-insensitive options used for the
        /// login reply still bind it.
        /// </summary>
        public string goId { get; set; }
    }

    public class StoreModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
    }

    public class ApiResponseModel
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Data { get; set; } // Token
        public bool IsAdmin { get; set; }
        public UserModel MainUser { get; set; }
        public UserModel StoreUser { get; set; }
    }
}
