using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration
{
    /// <summary>
    /// Represents a user or a group.
    /// </summary>
    public class InheritingPrincipal : IEquatable<InheritingPrincipal>, IComparable<InheritingPrincipal>
    {
        /// <summary>
        /// Creates a new instance of <see cref="InheritingPrincipal"/> with the specified principal name and no inherited groups.
        /// </summary>
        /// <param name="name">Name of the backing user or group.</param>
        public InheritingPrincipal(string name) : this(name, Array.Empty<string>())
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="InheritingPrincipal"/> with the specified principal name and inherited groups.
        /// </summary>
        /// <param name="name">Name of the backing user or group.</param>
        /// <param name="inheritedGroups">The list of groups a backing user is apart of, if this object is a user.</param>
        public InheritingPrincipal(string name, IReadOnlyList<string> inheritedGroups)
        {
            // Name is case-insensitive for equality and hashing, but DisplayName ordering in
            // CompareTo uses the current culture's case-sensitive comparison.
            Name = name;
            InheritedGroups = inheritedGroups;
            // DisplayName is computed once here; InheritedGroups is not copied, so later changes
            // to the passed list change equality but not DisplayName.
            DisplayName = FormatDisplayName(Name, inheritedGroups);
        }

        /// <summary>
        /// Gets the name of the backing user or group.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the list of groups a backing user is apart of, if this object is a user.
        /// </summary>
        public IReadOnlyList<string> InheritedGroups { get; }

        /// <summary>
        /// Gets the user-presentable string for this user or group.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// With no groups the display name is the bare name; otherwise the groups are joined with
        /// the localized list separator and placed into the localized "inherited from groups"
        /// pattern.
        /// </summary>
        internal static string FormatDisplayName(string name, IEnumerable<string> inheritedGroups)
        {
            if (!inheritedGroups.Any())
            {
                return name;
            }

            var groupString = string.Join(LocalizedStrings.ListSeparator, inheritedGroups);
            return string.Format(CultureInfo.CurrentCulture, LocalizedStrings.UsersPage_PermissionInheritedFromGroups, name, groupString);
        }

        /// <inheritdoc/>
        public bool Equals(InheritingPrincipal other)
        {
            if (other is null)
            {
                return false;
            }

            // Group order matters: the same groups in a different order compare unequal, while the
            // name comparison ignores case.
            return Name.Equals(other.Name, StringComparison.InvariantCultureIgnoreCase) && InheritedGroups.SequenceEqual(other.InheritedGroups);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is InheritingPrincipal other && Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name);

        /// <summary>
        /// Combines user permissions with those in a group.
        /// </summary>
        /// <param name="user">User to aggregate permissions from.</param>
        /// <param name="groupsUserIsIn">Groups a user is a part of.</param>
        /// <returns>Aggregated permissions.</returns>
        public static IOrderedEnumerable<InheritingPrincipal> CreateSortedAggregatePermissions(
            User3 user,
            IEnumerable<Group3> groupsUserIsIn)
        {
            // A user with no permission list contributes nothing, but every group must have a
            // non-null Permissions.Permission or the next step throws.
            var userPermissions = user.Permissions?.Permission ?? Enumerable.Empty<string>();
            // Distinct keeps one entry per permission even when both the user and several groups
            // grant it.
            var allPermissions = userPermissions
                .Concat(groupsUserIsIn.SelectMany(g => g.Permissions.Permission))
                .Distinct();

            // Each permission is paired with the names of the groups that grant it; for example, a
            // permission in groups "a" and "b" becomes a principal with InheritedGroups ["a",
            // "b"], while one held only directly gets an empty list.
            var aggregate = allPermissions.GroupJoin(
                    groupsUserIsIn.SelectMany(g => g.Permissions.Permission.Select(p => (g, p))),
                    p => p,
                    x => x.p,
                    (p, xs) => new InheritingPrincipal(p, xs.Select(x => x.g.Name).ToList()));

            // Ordering uses CompareTo, so permissions with no granting group come first and the
            // rest follow by display name.
            return aggregate.OrderBy(p => p);
        }

        /// <summary>
        /// Creates a sorted list of users that use the specified permission, directly or through inherited groups.
        /// </summary>
        /// <param name="permissionName">Name of the permission.</param>
        /// <param name="users">Users to check.</param>
        /// <param name="groups">Groups to check.</param>
        /// <returns>Sorted users that use the permission.</returns>
        public static IOrderedEnumerable<InheritingPrincipal> CreateSortedAggregateUsers(
            string permissionName,
            IEnumerable<User3> users,
            IEnumerable<Group3> groups)
        {
            // The aggregate is lazy; sorting here forces one pass over users and groups each time
            // the result is enumerated.
            var userPermissionDisplayNames = CreateAggregateUsers(permissionName, users, groups);

            return userPermissionDisplayNames.OrderBy(u => u);
        }

        /// <inheritdoc/>
        public int CompareTo(InheritingPrincipal other)
        {
            if (other is null)
            {
                return 1;
            }

            // Principals with no inherited groups always sort before those with groups, regardless
            // of name.
            bool thisHasInheritedGroup = InheritedGroups.Any();
            bool otherHasInheritedGroup = other.InheritedGroups.Any();

            if (thisHasInheritedGroup && !otherHasInheritedGroup)
            {
                return 1;
            }

            if (!thisHasInheritedGroup && otherHasInheritedGroup)
            {
                return -1;
            }

            // Ordinal position within each partition follows culture-sensitive comparison of the
            // formatted display names, not the raw names.
            return DisplayName.CompareTo(other.DisplayName);
        }

        /// <summary>
        /// Tests if <paramref name="left"/> equals <paramref name="right"/>.
        /// </summary>
        /// <param name="left">Left hand value.</param>
        /// <param name="right">Right hand value.</param>
        /// <returns>True if left equals right, false otherwise.</returns>
        public static bool operator ==(InheritingPrincipal left, InheritingPrincipal right)
        {
            // Null equals only null; a non-null left defers to Equals, which returns false for a
            // null right.
            if (left is object)
            {
                return left.Equals(right);
            }

            return right is null;
        }

        /// <summary>
        /// Tests if <paramref name="left"/> doesn't equal <paramref name="right"/>.
        /// </summary>
        /// <param name="left">Left hand value.</param>
        /// <param name="right">Right hand value.</param>
        /// <returns>True if left doesn't equal right, false otherwise.</returns>
        public static bool operator !=(InheritingPrincipal left, InheritingPrincipal right) => !(left == right);

        /// <summary>
        /// Tests if <paramref name="left"/> is less than <paramref name="right"/>.
        /// </summary>
        /// <param name="left">Left hand value.</param>
        /// <param name="right">Right hand value.</param>
        /// <returns>True if left is less than right, false otherwise.</returns>
        public static bool operator <(InheritingPrincipal left, InheritingPrincipal right)
        {
            // A null left is less than any non-null right, matching CompareTo's treatment of null
            // as smallest.
            return left is object ? left.CompareTo(right) < 0 : right is object;
        }

        /// <summary>
        /// Tests if <paramref name="left"/> is less than or equal to <paramref name="right"/>.
        /// </summary>
        /// <param name="left">Left hand value.</param>
        /// <param name="right">Right hand value.</param>
        /// <returns>True if left is less than or equal to right, false otherwise.</returns>
        public static bool operator <=(InheritingPrincipal left, InheritingPrincipal right)
        {
            // A null left is less than or equal to everything, including another null.
            return left is null || left.CompareTo(right) <= 0;
        }

        /// <summary>
        /// Tests if <paramref name="left"/> is greater than <paramref name="right"/>.
        /// </summary>
        /// <param name="left">Left hand value.</param>
        /// <param name="right">Right hand value.</param>
        /// <returns>True if left is greater than right, false otherwise.</returns>
        public static bool operator >(InheritingPrincipal left, InheritingPrincipal right)
        {
            // A null left is never greater than anything.
            return left is object && left.CompareTo(right) > 0;
        }

        /// <summary>
        /// Tests if <paramref name="left"/> is greater than or equal to <paramref name="right"/>.
        /// </summary>
        /// <param name="left">Left hand value.</param>
        /// <param name="right">Right hand value.</param>
        /// <returns>True if left is greater than or equal to right, false otherwise.</returns>
        public static bool operator >=(InheritingPrincipal left, InheritingPrincipal right)
        {
            // A null left is greater than or equal only to another null.
            return left is object ? left.CompareTo(right) >= 0 : right is null;
        }

        /// <summary>
        /// Users with the permission directly are listed without groups even if a group also grants
        /// it; other users appear only when at least one granting group contains them.
        /// </summary>
        private static IEnumerable<InheritingPrincipal> CreateAggregateUsers(string permissionName, IEnumerable<User3> users, IEnumerable<Group3> groups)
        {
            // Get all the groups with the selected permission as a cache
            var groupsWithPermission = groups.Where(g => g.Permissions.Permission.Contains(permissionName)).ToList();

            // Loop through each user
            foreach (var user in users)
            {
                // Check if the user has the permission directly
                if (user.Permissions?.Permission.Contains(permissionName) == true)
                {
                    // Direct holders skip the group lookup, so their display name never lists
                    // groups.
                    yield return new InheritingPrincipal(user.Name);
                    continue;
                }

                // Query the cached groups to see if any of them contain the user
                var userGroups = groupsWithPermission.Where(g => g.Users.User.Contains(user.Name)).Select(x => x.Name).ToList();
                // Users reached by neither route are left out entirely.
                if (userGroups.Any())
                {
                    yield return new InheritingPrincipal(user.Name, userGroups);
                }
            }
        }
    }
}
