// Stand-in for the host platform's SDK (controller part): the user store and the content library
// index, kept in memory, and four password hash routines of its own.
using Intelledox.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Intelledox.Controller
{
    public static class UserController
    {
        public static List<User> Users { get; } = new List<User>();

        public static User FindUserByUsername(string username)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        public static string HashPasswordFormat1(string password)
        {
            return Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes(password)));
        }

        public static string HashPasswordFormat2(string password, string salt)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));
        }

        public static string HashPasswordFormat3(string password, string salt)
        {
            return Convert.ToBase64String(HMACSHA512.HashData(Encoding.UTF8.GetBytes(salt), Encoding.UTF8.GetBytes(password)));
        }

        public static string HashPasswordFormat4(string password, string salt)
        {
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes(salt), 10000, HashAlgorithmName.SHA256, 32));
        }
    }

    public static class ContentItemController
    {
        public static List<ContentItem> Items { get; } = new List<ContentItem>();

        public static ContentItemCollection GetContentItems(Guid businessUnitGuid, string name)
        {
            var result = new ContentItemCollection();
            result.AddRange(Items.Where(i => i.BusinessUnitGuid == businessUnitGuid && i.Name == name));
            return result;
        }
    }
}
