/*
 * Serializable data classes for login credentials, a registration request and a user record.
 */
using System;
using System.Collections.Generic;

namespace Miveno
{
    [Serializable]
    public class LoginData
    {
        public string username;
        public string password;
    }

    [Serializable]
    public class RegisterData
    {
        public string Username;
        public string email;
        public string plainPassword;
        public bool isActive;
        public string code;
        /// <summary>
        /// New registrations default to the single role ROLE_USER.
        /// </summary>
        public string[] roles = { "ROLE_USER" };
        
    }
    
    [Serializable]
    public class UserData
    {
        public string id;
        public string Username;
        public string email;
        public List<string> roles;
        /// <summary>
        /// Held as a string here, while RegisterData holds the same flag as a bool.
        /// </summary>
        public string isActive;
        public string plainPassword;
        public string userSettings;

        /// <summary>
        /// New records default to role ROLE_USER, isActive "true" and empty settings, and they keep
        /// the other fields null.
        /// </summary>
        public UserData()
        {
            roles = new List<string> { "ROLE_USER" };
            isActive = "true";
            userSettings = "";
        }
    }
}
