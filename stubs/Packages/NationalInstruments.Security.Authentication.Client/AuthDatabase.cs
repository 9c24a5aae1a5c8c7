// Stands in for the auth-database types of the NI authentication client package (AuthDB2 and its users,
// groups and permissions), as NIAuthSvcClient and the device stand-in exchange them in JSON.
using System.Collections.Generic;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>A named entry of the database.</summary>
    public abstract class Principal
    {
        public string Name { get; set; }
        public bool BuiltIn { get; set; }
        public ushort ID { get; set; }
    }

    public class User3 : Principal
    {
        public string Comments { get; set; }
        /// <summary>Made by NIAuthenticator.GetPasswordHash.</summary>
        public string PasswordHash { get; set; }
        /// <summary>Hex MD5 of "name:NIAuth:password".</summary>
        public string DigestAuthHash { get; set; }
        /// <summary>When the password last changed, in seconds since the Unix epoch (UTC).</summary>
        public long LastChanged { get; set; }
        public string UnixHomeDir { get; set; }
        public string UnixShell { get; set; }
        public uint UnixUid { get; set; }
        /// <summary>The permissions given to the user directly.</summary>
        public PermissionStringSequence Permissions { get; set; } = new PermissionStringSequence();
    }

    public class Group : Principal
    {
        /// <summary>The names of the members.</summary>
        public UserStringSequence Users { get; set; } = new UserStringSequence();
    }

    public class Group3 : Group
    {
        public PermissionStringSequence Permissions { get; set; } = new PermissionStringSequence();
    }

    public class Permission2 : Principal
    {
        public string Comments { get; set; }
    }

    public class UserStringSequence
    {
        public List<string> User { get; set; } = new List<string>();
    }

    public class PermissionStringSequence
    {
        public List<string> Permission { get; set; } = new List<string>();
    }

    public class UserCollection3
    {
        public User3[] User3 { get; set; }
    }

    public class GroupCollection3
    {
        public Group3[] Group3 { get; set; }
    }

    public class PermissionCollection2
    {
        public Permission2[] Permission2 { get; set; }
    }

    /// <summary>The whole database.</summary>
    public class AuthDB2
    {
        public UserCollection3 Users3 { get; set; }
        public GroupCollection3 Groups3 { get; set; }
        public PermissionCollection2 Permissions2 { get; set; }
    }
}
