// Stand-in for the Parse SDK's ParseUser: sign-up, log-in with a salted password hash, the
// current user (kept across restarts), the user's values fetched from and saved to the store, and password
// resets (recorded and printed: no mail is sent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        static ParseUser current;
        static bool currentLoaded;
        public static readonly List<string> passwordResetsSent = new List<string>();

        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The logged-in user, read from the store on first use.
        /// </summary>
        public static ParseUser CurrentUser
        {
            get
            {
                if (!currentLoaded)
                {
                    currentLoaded = true;
                    JsonObject store = ParseStore.Load();
                    string id = (string)store["current"];
                    if (id != null && Users(store)[id] != null)
                        current = FromRecord(store, id);
                }
                return current;
            }
        }

        public Task SignUpAsync()
        {
            return ParseStore.Run(store =>
            {
                if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                    throw new ArgumentException("Cannot sign up a user without a username and a password.");
                // Only the username is checked for clashes; a Parse server also refuses a sign-up
                // whose email is already taken.
                if (FindId(store, "username", Username) != null)
                    throw new InvalidOperationException("Username " + Username + " already taken.");
                byte[] salt = RandomNumberGenerator.GetBytes(16);
                ObjectId = Guid.NewGuid().ToString("N").Substring(0, 10);
                JsonObject record = new JsonObject { ["salt"] = Convert.ToBase64String(salt), ["hash"] = Hash(Password, salt) };
                Users(store)[ObjectId] = record;
                Password = null;
                Write(record);
                SetCurrent(store, this);
                return true;
            });
        }

        public static Task<ParseUser> LogInAsync(string username, string password)
        {
            return ParseStore.Run(store =>
            {
                string id = FindId(store, "username", username);
                if (id == null)
                    throw new UnauthorizedAccessException("Invalid username/password.");
                JsonObject record = Users(store)[id].AsObject();
                byte[] hash = Convert.FromBase64String(Hash(password, Convert.FromBase64String((string)record["salt"])));
                if (!CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String((string)record["hash"])))
                    throw new UnauthorizedAccessException("Invalid username/password.");
                ParseUser user = FromRecord(store, id);
                SetCurrent(store, user);
                return user;
            });
        }

        public static void LogOut()
        {
            JsonObject store = ParseStore.Load();
            SetCurrent(store, null);
            ParseStore.Save(store);
        }

        public static Task RequestPasswordResetAsync(string email)
        {
            return ParseStore.Run(store =>
            {
                if (FindId(store, "email", email) == null)
                    throw new InvalidOperationException("No user found with email " + email + ".");
                passwordResetsSent.Add(email);
                Debug.Log("Parse: password reset e-mail sent to " + email);
                return true;
            });
        }

        public Task<ParseUser> FetchAsync()
        {
            return ParseStore.Run(store =>
            {
                Read(Record(store));
                return this;
            });
        }

        /// <summary>
        /// A user with an id already holds its values, so only the server check is made.
        /// </summary>
        public Task<ParseUser> FetchIfNeededAsync()
        {
            return ObjectId == null ? FetchAsync() : ParseStore.Run(store => this);
        }

        public Task SaveAsync()
        {
            return ParseStore.Run(store =>
            {
                Write(Record(store));
                return true;
            });
        }

        static JsonObject Users(JsonObject store)
        {
            return store["users"].AsObject();
        }

        static string FindId(JsonObject store, string field, string value)
        {
            return Users(store).Where(u => (string)u.Value[field] == value).Select(u => u.Key).FirstOrDefault();
        }

        static ParseUser FromRecord(JsonObject store, string id)
        {
            ParseUser user = new ParseUser { ObjectId = id };
            user.Read(Users(store)[id].AsObject());
            return user;
        }

        static void SetCurrent(JsonObject store, ParseUser user)
        {
            current = user;
            currentLoaded = true;
            store["current"] = user == null ? null : user.ObjectId;
        }

        static string Hash(string password, byte[] salt)
        {
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, 100000, HashAlgorithmName.SHA256, 32));
        }

        JsonObject Record(JsonObject store)
        {
            JsonNode record = ObjectId == null ? null : Users(store)[ObjectId];
            if (record == null)
                throw new InvalidOperationException("The user has not been signed up.");
            return record.AsObject();
        }

        void Read(JsonObject record)
        {
            Username = (string)record["username"];
            Email = (string)record["email"];
            string owner = (string)record["acl"];
            ACL = owner == null ? null : new ParseACL(owner);
            values = (Dictionary<string, object>)ParseStore.Decode(record["data"]);
        }

        void Write(JsonObject record)
        {
            record["username"] = Username;
            record["email"] = Email;
            record["acl"] = ACL == null ? null : ACL.ownerId;
            record["data"] = ParseStore.Encode(values);
        }
    }
}
