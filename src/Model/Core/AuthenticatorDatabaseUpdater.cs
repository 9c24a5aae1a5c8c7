/*
 * Edits in-memory lists of users, groups and permissions. It creates users and permissions, grants
 * permissions, manages group membership, removes entries and checks candidate names. Entries are
 * matched by name, case-insensitively. Links between entries are stored as name strings in each
 * group's member list and in each user's or group's permission list, so removals also strip those
 * names. A new entry gets an unused 16-bit ID taken from the sorted existing IDs and, when no name
 * is given, a generated name built from a counter kept across calls.
 */
using NationalInstruments.Internal.SystemApi;
using NationalInstruments.Security.Authentication.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    public class AuthenticatorDatabaseUpdater
    {
        /// <summary>
        /// Suffix for generated names. It persists across calls and is only ever incremented, and
        /// user and permission name generation both use it.
        /// </summary>
        private int _nameCounter = 0;

        //new Posix name - start with alphabet and contains only alphanumeric and _, -, $, and .
        private const string PosixNameRegex = "^[a-zA-Z][-_.$a-zA-Z0-9]*$";

        /// <summary>
        /// Both name arrays are checked first, so an unknown group or permission throws
        /// InvalidItemNameException before allUsers or any group is changed.
        /// </summary>
        public User3 NewUser(string name, string password, string[] groups, string[] permissions, IList<User3> allUsers, IReadOnlyList<Group3> allGroups, IReadOnlyList<Permission2> allPermissions)
        {
            // throws InvalidItemNameException if a group or permission doesn't exist
            ValidItemNames(groups, allGroups);
            ValidItemNames(permissions, allPermissions);

            User3 user = NewItem(name, allUsers);
            user.Comments = string.Empty;

            // The hash uses user.Name rather than name, because NewItem may have generated the
            // name when name was null or empty.
            user.PasswordHash = NIAuthenticator.GetPasswordHash(user.Name, password);

            // Whole seconds since the Unix epoch; the cast truncates any fractional part.
            user.LastChanged = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            allUsers.Add(user);
            // The list must exist before GrantPermissions below adds to it.
            user.Permissions = new PermissionStringSequence();

            // add user to the named groups
            AddToGroups(user, groups, allGroups);
            GrantPermissions(user, permissions);

            return user;
        }

        public Permission2 NewPermission(string name, IReadOnlyList<User3> users, IReadOnlyList<Group3> groups, IList<Permission2> permissions)
        {
            // NewItem only builds the entry; it is not in the list until the next line adds it.
            Permission2 permission = NewItem(name, permissions);
            permissions.Add(permission);

            // "administrators" and "admin" always get permission to administer the new permission
            GrantPermissions(LookupItem("administrators", groups), new[] { permission.Name });
            // LookupItem throws if there is no group "administrators" or no user "admin". By then
            // the new permission is already in permissions and may already be granted to the
            // group.
            GrantPermissions(LookupItem("admin", users), new[] { permission.Name });

            return permission;
        }

        public Permission2 NewPermission2(string name, string comments, IReadOnlyList<User3> users, IReadOnlyList<Group3> groups, IList<Permission2> permissions)
        {
            Permission2 permission = NewPermission(name, users, groups, permissions);
            permission.Comments = comments;

            return permission;
        }

        public void GrantPermissions(User3 user, string[] permissions)
        {
            // A name is added only when Contains reports it absent, so granting the same
            // permission twice leaves one entry.
            foreach (string p in permissions)
                if (!user.Permissions.Permission.Contains(p))
                    user.Permissions.Permission.Add(p);
        }

        public void GrantPermissions(Group3 group, string[] permissions)
        {
            foreach (string p in permissions)
                if (!group.Permissions.Permission.Contains(p))
                    group.Permissions.Permission.Add(p);
        }
        public void AddToGroups(User3 user, string[] groupNames, IReadOnlyList<Group3> allGroups)
        {
            foreach (string name in groupNames)
            {
                Group3 group = LookupItem(name, allGroups);

                // Membership is stored by user name, so renaming a user would need every group's
                // list updated too.
                if (!group.Users.User.Contains(user.Name))
                    group.Users.User.Add(user.Name);
            }
        }

        /// <summary>
        /// returns zero-based index of the name in the set of items or -1 if not found
        /// </summary>
        public int FindIndex<T>(string name, IEnumerable<T> allItems) where T : Principal
        {
            int index = 0;
            foreach (var item in allItems)
            {
                // The comparison is case-insensitive under the invariant culture, so "Admin"
                // matches "admin". The first match wins.
                if (StringComparer.InvariantCultureIgnoreCase.Compare(item.Name, name) == 0)
                    return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// looks up the named item, and either returns it or throws an InvalidItemNameException
        /// </summary>
        public T LookupItem<T>(string name, IEnumerable<T> allItems) where T : Principal
        {
            var index = FindIndex(name, allItems);
            if (index < 0)
                throw new InvalidItemNameException();
            // ElementAt enumerates allItems again to reach the found position.
            return allItems.ElementAt(index);
        }

        /// <summary>
        /// verifies that all names exist
        /// </summary>
        public void ValidItemNames<T>(string[] names, IEnumerable<T> allItems) where T : Principal
        {
            // The looked-up item is discarded; only the exception matters. An empty array passes
            // without any check.
            foreach (string name in names)
                LookupItem(name, allItems);
        }
        public void RemoveUser(string name, IList<User3> users, IReadOnlyList<Group3> groups)
        {
            int index = FindIndex(name, users);

            if (index < 0)
                throw new InvalidItemNameException();

            User3 user = users[index];

            // A built-in user is rejected before anything is modified, so a throw leaves all lists
            // unchanged.
            if (user.BuiltIn)
                throw new OperationNotAllowedException();

            // Every group drops the name before the user entry goes, so no group keeps a member
            // name with no matching user.
            foreach (Group3 group in groups)
                group.Users.User.Remove(user.Name);

            users.RemoveAt(index);
        }

        public void RemovePermission(string name, IReadOnlyList<User3> users, IReadOnlyList<Group3> groups, IList<Permission2> permissions)
        {
            int index = FindIndex(name, permissions);

            if (index < 0)
                throw new InvalidItemNameException();

            Permission2 permission = permissions[index];

            if (permission.BuiltIn)
                throw new OperationNotAllowedException();

            // The permission name is stripped from every group and every user before the entry
            // itself is removed.
            foreach (Group3 group in groups)
                group.Permissions.Permission.Remove(permission.Name);

            foreach (User3 user in users)
                user.Permissions.Permission.Remove(permission.Name);

            permissions.RemoveAt(index);
        }

        public bool IsPosixName(string name)
        {
            // For example, "a1.b$_-" matches the pattern, while "1abc" and "_x" fail because the
            // first character must be an ASCII letter.
            var regex = Regex.Match(name, PosixNameRegex);
            return regex.Success;
        }

        public bool IsDesktopName(string name)
        {
            // char.IsLetter accepts any Unicode letter, unlike the ASCII-only POSIX pattern.
            // Indexing name[0] needs at least one character, which CheckName ensures before
            // calling this.
            if (!char.IsLetter(name[0]))
                return false;

            for (int i = 1; i < name.Length; ++i)
            {
                if (!IsDesktopChar(name[i]))
                    return false;
            }

            return true;
        }

        public void CheckName<T>(string newName, List<T> allItems, bool isLinuxRT) where T : Principal
        {
            // The checks run in a fixed order (empty, then illegal format, then duplicate), so a
            // name that fails several checks reports the first failure.
            if (String.IsNullOrEmpty(newName))
                throw new EmptyNameException();

            bool nameValid = isLinuxRT ? IsPosixName(newName) : IsDesktopName(newName);

            if (!nameValid)
                throw new IllegalNameException();

            // The duplicate test uses FindIndex, so it ignores case.
            if (FindIndex(newName, allItems) >= 0)
                throw new DuplicateNameException();
        }

        private T NewItem<T>(string name, IEnumerable<T> list) where T : Principal, new()
        {
            T item = new T();
            item.BuiltIn = false;
            // The IDs are sorted because FindFirstAvailableID requires sorted input.
            ushort[] ids = list.Select(i => i.ID).ToArray<ushort>();
            Array.Sort(ids);
            item.ID = FindFirstAvailableID(ids);

            // no available ID was found
            if (item.ID == UInt16.MaxValue)
                return null;

            // A non-empty name is used as given, without the format and duplicate checks that
            // CheckName performs.
            item.Name = String.IsNullOrEmpty(name) ? FindNewName(NewNamePrefix(item), list) : name;
            // FindNewName returns an empty string when the counter is exhausted, and that case
            // gives null here.
            return item.Name.Any() ? item : null;    // returns null if no valid name found.
        }

        public static string GetAuthenticationHash(string username, string password)
        {
            string hexValue = string.Empty;
            MD5Managed md5 = new MD5Managed();
            // For user "ops" and password "pw", the hashed text is "ops:NIAuth:pw" encoded as
            // UTF-8.
            byte[] hashValue = md5.ComputeHash(Encoding.UTF8.GetBytes(username + ":NIAuth:" + password));
            foreach (byte b in hashValue)
            {
                // Each byte becomes two lowercase hex characters, high nibble first; for example,
                // 0xA3 becomes "a3".
                hexValue += _kHexChars[(b >> 4) & 0xF];     // Upper nibble (4 bits)
                hexValue += _kHexChars[(b & 0xF)];          // Lower nibble (4 bits)
            }
            return hexValue;
        }
        private string FindNewName<T>(string prefix, IEnumerable<T> existingItems) where T : Principal, new()
        {
            // With prefix "newuser", the loop tries "newuser0", "newuser1" and so on, skipping
            // names already taken in any letter case. Because the counter is not reset, it
            // continues from the last value used.
            while (FindIndex(prefix + _nameCounter, existingItems) >= 0)
            {
                if (_nameCounter == Int32.MaxValue)
                    return string.Empty; // error: all names are in use
                else
                    _nameCounter++;
            }

            return prefix + _nameCounter;
        }

        /// <summary>
        /// Searches the sorted slice ids[first..last] for a gap and returns a value just past a
        /// present ID, or ushort.MaxValue when the slice it examines shows no gap.
        /// </summary>
        private UInt16 FindFirstAvailableIDHelper(int first, int last, UInt16[] ids)
        {
            if (first > last)
                return ushort.MaxValue;

            int n = last - first + 1;
            // A slice whose span equals its length has no gap. For example, {3,4,5} spans 5-3+1=3
            // across 3 elements.
            if (ids[last] - ids[first] + 1 == n)
                return ushort.MaxValue;

            // Two non-consecutive IDs have a gap right after the first; for example, {4,7} gives
            // 5.
            if (n == 2)
                return (ushort)(ids[first] + 1);

            // The left half includes mid, so gaps next to mid on its left are found there. For
            // {0,1,3}, mid=1, the left half {0,1} has no gap, mid+1 equals last, and 1+1<3 returns
            // 2.
            int mid = first + n / 2;

            var result = FindFirstAvailableIDHelper(first, mid, ids);
            if (result == ushort.MaxValue)
            {
                if (mid + 1 == last)
                {
                    if (ids[mid] + 1 < ids[last])
                        return (ushort)(ids[mid] + 1);
                }
                else
                    result = FindFirstAvailableIDHelper(mid + 1, last, ids);
            }
            return result;
        }

        // requires sorted ids
        private UInt16 FindFirstAvailableID(UInt16[] ids)
        {
            if (ids.Length == 0)
                return 0;

            UInt16 r = FindFirstAvailableIDHelper(0, ids.Length - 1, ids);

            // When no gap is found, the value below the smallest ID is used if that ID is above
            // zero. Otherwise the value above the largest is used; for example, {0,1,2} gives 3
            // and {2,3} gives 1.
            if (r == ushort.MaxValue && ids.Length < ushort.MaxValue)
                return (ushort)(ids[0] > 0 ? ids[0] - 1 : ids[ids.Length - 1] + 1);

            return r;
        }

        /// <summary>
        /// Any type other than User3 or Permission2 gets an empty prefix, so its generated name is
        /// only the counter digits.
        /// </summary>
        private string NewNamePrefix(object o)
        {
            // NOTE: implicitly checks for null too
            if (o is User3) return "newuser";
            if (o is Permission2) return "newpermission";
            return string.Empty;
        }

        private bool IsDesktopChar(char c)
        {
            return (Char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '$' || c == '.');
        }

        /// <summary>
        /// Hex digits in lowercase, indexed by nibble value 0–15.
        /// </summary>
        private static readonly string _kHexChars = "0123456789abcdef";
    }

    /// <summary>
    /// Thrown by LookupItem, RemoveUser and RemovePermission when a name matches no entry.
    /// </summary>
    public class InvalidItemNameException : Exception
    {
        public InvalidItemNameException(string message) : base(message) { }
        public InvalidItemNameException(string message, Exception innerException) : base(message, innerException) { }
        public InvalidItemNameException() : base() { }
    }

    /// <summary>
    /// Thrown when removing a user or permission whose BuiltIn flag is set.
    /// </summary>
    public class OperationNotAllowedException : Exception
    {
        public OperationNotAllowedException(string message) : base(message) { }
        public OperationNotAllowedException(string message, Exception innerException) : base(message, innerException) { }
        public OperationNotAllowedException() : base() { }
    }

    /// <summary>
    /// Common base for the three name-check failures thrown by CheckName, so callers can catch them
    /// together.
    /// </summary>
    public class AuthenticatorDatabaseNameException : Exception
    {
        public AuthenticatorDatabaseNameException(string message) : base(message) { }
        public AuthenticatorDatabaseNameException(string message, Exception innerException) : base(message, innerException) { }
        public AuthenticatorDatabaseNameException() : base() { }
    }

    public class EmptyNameException : AuthenticatorDatabaseNameException
    {
        public EmptyNameException(string message) : base(message) { }
        public EmptyNameException(string message, Exception innerException) : base(message, innerException) { }
        public EmptyNameException() : base() { }
    }

    public class IllegalNameException : AuthenticatorDatabaseNameException
    {
        public IllegalNameException(string message) : base(message) { }
        public IllegalNameException(string message, Exception innerException) : base(message, innerException) { }
        public IllegalNameException() : base() { }
    }

    public class DuplicateNameException : AuthenticatorDatabaseNameException
    {
        public DuplicateNameException(string message) : base(message) { }
        public DuplicateNameException(string message, Exception innerException) : base(message, innerException) { }
        public DuplicateNameException() : base() { }
    }
}
