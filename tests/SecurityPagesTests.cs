/*
 * Exercises the Users, Groups and Permissions view models against the device's authentication
 * database. Each add test makes a uniquely named item through a page, saves it and reads it back
 * through ReloadAsync. ReloadAsync starts a separate BunitContext, so what it reads must come from
 * the device and not from the first page's state. ChooseAsync answers the list-box dialog that the
 * add commands open. The last two tests check the name validation messages, and the error captions
 * shown when the logged-in user loses GetDB and SetDB while its session still lists them.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.ViewModel;
using NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration;
using Xunit;

namespace NationalInstruments.WebConfiguration.Tests;

/// <summary>
/// The Users, Groups and Permissions pages through their view models and the auth database of the stand-in: each
/// change is saved and seen again after a fresh start of the app; plus the name check and a refused session.
/// </summary>
[Collection(DeviceCollection.Name)]
public class SecurityPagesTests : BunitContext
{
    [Fact]
    public async Task UsersPageAddsAUserWithPasswordGroupAndPermission()
    {
        await TestApp.StartAsync(this, "admin");
        var page = Services.GetRequiredService<UsersPageViewModel>();
        await page.InitializeAsync();
        var name = UniqueName("alice");

        await page.AddUserAsync();
        await page.SetNewUserNameAsync(name);
        var passwordDialog = Services.GetRequiredService<ChangePasswordDialogViewModel>();
        // The password change is started but not awaited, because it waits on the dialog; it
        // completes after the dialog is filled in and confirmed with OnClickYes.
        var changing = page.OnChangePasswordAsync();
        passwordDialog.SetNewPassword("Secret1");
        passwordDialog.SetConfirmNewPassword("Secret1");
        passwordDialog.OnClickYes();
        await changing;
        await ChooseAsync(page.AddGroupAsync, "operators");
        await ChooseAsync(page.AddPermissionAsync, "GetWSAPIKey");
        await page.SetSelectedCommentsAsync("From QA");
        Assert.True(await page.SaveAsync());

        var (groups, permissions, comments) = await ReloadAsync((UsersPageViewModel users) =>
        {
            users.SelectUserByName(name);
            return (users.GroupNames.ToList(), users.PermissionNames.ToList(), users.SelectedComments);
        });
        // The new user is in everyone as well as operators, and the Reboot permission it gets from
        // operators is listed with its group in parentheses.
        Assert.Equal(["everyone", "operators"], groups);
        Assert.Contains("GetWSAPIKey", permissions);
        Assert.Contains("Reboot (from operators)", permissions);
        Assert.Equal("From QA", comments);
        await using var app = new BunitContext();
        // Logging in as the new user with Secret1 in a separate context checks that the password
        // was saved.
        await TestApp.StartAsync(app, name, "Secret1");
    }

    [Fact]
    public async Task GroupsPageAddsAndRemovesAMemberAndAPermission()
    {
        await TestApp.StartAsync(this, "admin");
        var database = Services.GetRequiredService<IAuthenticatorDatabaseService>();
        // Reverts, creates a user and a permission directly in the database and saves them, so the
        // Groups page loaded next can offer both in its dialogs.
        await database.RevertAsync();
        var user = database.NewUser(UniqueName("grace"), string.Empty).Name;
        var permission = database.NewPermission(UniqueName("ReadLogs")).Name;
        await database.SaveAsync();
        var page = Services.GetRequiredService<GroupsPageViewModel>();
        await page.InitializeAsync();
        // Used for both reloads: it selects operators in the fresh page and copies its member and
        // permission names.
        Func<GroupsPageViewModel, (List<string>, List<string>)> readOperators = groups =>
        {
            groups.SelectGroupByName("operators");
            return (groups.UserNames.ToList(), groups.PermissionNames.ToList());
        };

        page.SelectGroupByName("operators");
        await ChooseAsync(page.AddUserAsync, user);
        await ChooseAsync(page.AddPermissionAsync, permission);
        Assert.True(await page.SaveAsync());
        var (members, permissions) = await ReloadAsync(readOperators);
        Assert.Contains(user, members);
        Assert.Contains(permission, permissions);

        // Selecting by setting the properties and then removing undoes both adds before the second
        // save.
        page.SelectedUserName = user;
        await page.RemoveUserAsync();
        page.SelectedPermissionName = permission;
        await page.RemovePermissionAsync();
        Assert.True(await page.SaveAsync());
        (members, permissions) = await ReloadAsync(readOperators);
        Assert.DoesNotContain(user, members);
        Assert.DoesNotContain(permission, permissions);
    }

    [Fact]
    public async Task PermissionsPageAddsARenamedPermissionWithComments()
    {
        var login = await TestApp.StartAsync(this, "admin");
        var page = Services.GetRequiredService<PermissionsPageViewModel>();
        await page.InitializeAsync();
        var name = UniqueName("ReadLogs");

        await page.AddPermissionAsync();
        await page.RenamePermissionAsync(name);
        await page.SetSelectedCommentsAsync("Read the device logs");
        // admin gains the new permission, so the save asks to log out.
        var saving = page.SaveAsync();
        // OnClickYes answers the question while the save is pending; afterwards admin is logged
        // out, as the LoggedIn check shows.
        Services.GetRequiredService<MessageBoxDialogViewModel>().OnClickYes();
        Assert.True(await saving);
        Assert.False(login.LoggedIn);

        var (names, comments, groups) = await ReloadAsync((PermissionsPageViewModel permissions) =>
        {
            permissions.SelectedPermissionName = name;
            return (permissions.PermissionNames.ToList(), permissions.SelectedComments, permissions.GroupNames.ToList());
        });
        Assert.Contains(name, names);
        Assert.Equal("Read the device logs", comments);
        // After the reload the new permission belongs only to administrators.
        Assert.Equal(["administrators"], groups);
    }

    [Fact]
    public async Task AnEmptyOrDuplicateNameShowsTheNameErrorAndBlocksSaving()
    {
        await TestApp.StartAsync(this, "admin");
        var users = Services.GetRequiredService<UsersPageViewModel>();
        await users.InitializeAsync();
        await users.AddUserAsync();

        await users.SetNewUserNameAsync(string.Empty);
        Assert.Equal("Enter a name.", users.UsernameError);
        // An empty name blocks saving as well as showing its message.
        Assert.False(users.CanSave);
        await users.SetNewUserNameAsync("admin");
        Assert.Equal("That name is already in use.", users.UsernameError);
        // With a duplicate the selected user name still shows what was typed.
        Assert.Equal("admin", users.SelectedUsername);
        var name = UniqueName("carol");
        // A unique name clears the error, renames the new user and allows saving again.
        await users.SetNewUserNameAsync(name);
        Assert.False(users.ShowUsernameError);
        Assert.Equal(name, users.SelectedUser.Name);
        Assert.True(users.CanSave);

        var permissions = Services.GetRequiredService<PermissionsPageViewModel>();
        await permissions.InitializeAsync();
        await permissions.AddPermissionAsync();
        // Permission names are checked the same way; GetDB already exists.
        await permissions.RenamePermissionAsync("GetDB");
        Assert.Equal("That name is already in use.", permissions.PermissionNameError);
        Assert.False(permissions.CanSave);
    }

    [Fact]
    public async Task ASessionWhoseUserLostGetDBAndSetDBIsRefusedWithTheProjectsMessages()
    {
        var login = await TestApp.StartAsync(this, "admin");
        var database = Services.GetRequiredService<IAuthenticatorDatabaseService>();
        await database.RevertAsync();
        // Admin creates a user that has only GetDB and SetDB and saves it, then the session
        // switches to that user.
        var name = database.NewUser(UniqueName("dave"), "Secret1", ["everyone"], ["GetDB", "SetDB"]).Name;
        await database.SaveAsync();
        await login.LogOutAsync();
        Assert.True(await login.LogInAsync(name, "Secret1"));
        var page = Services.GetRequiredService<GroupsPageViewModel>();
        await page.InitializeAsync();
        var error = Services.GetRequiredService<ErrorDialogViewModel>();

        // The user drops its own GetDB and SetDB; its session still lists them.
        database.Users.Single(u => u.Name == name).Permissions.Permission.Clear();
        await database.SaveAsync();
        // The saved database no longer grants these permissions but the session still lists them,
        // so the page's revert and save are refused and show these captions.
        await page.RevertAsync();
        Assert.Equal("You do not have permission to view the security settings.", error.Caption);
        page.SelectGroupByName("operators");
        await ChooseAsync(page.AddUserAsync, name);
        var saving = page.SaveAsync();
        // The save still asks its question; yes is answered and the save then returns false.
        Services.GetRequiredService<MessageBoxDialogViewModel>().OnClickYes();
        Assert.False(await saving);
        Assert.Equal("You do not have permission to change the security settings.", error.Caption);

        await login.LogOutAsync();
        Assert.True(await login.LogInAsync(name, "Secret1"));
        // After a fresh login the session no longer holds the permissions: the Groups page
        // requires login, and the Users page shows only the single-user view.
        Assert.True(page.LoginRequired);
        Assert.True(Services.GetRequiredService<UsersPageViewModel>().ShowSingleUsersView);
    }

    /// <summary>Opens the page in a fresh start of the app, as a reload of the browser does, logged in as admin.</summary>
    private static async Task<T> ReloadAsync<TPage, T>(Func<TPage, T> read)
        where TPage : RevertiblePageViewModel
    {
        // A new BunitContext gives a separate service container, so nothing from the test's own
        // page is reused; await using disposes it after reading.
        await using var app = new BunitContext();
        await TestApp.StartAsync(app, "admin");
        var page = app.Services.GetRequiredService<TPage>();
        await page.InitializeAsync();
        return read(page);
    }

    /// <summary>Runs an add command and picks the item in its list-box dialog, then OK.</summary>
    private async Task ChooseAsync(Func<Task> add, string item)
    {
        var dialog = Services.GetRequiredService<ListBoxDialogViewModel>();
        // The add command is started but not awaited, because it waits for the dialog; picking the
        // item's index and pressing OK lets it finish.
        var adding = add();
        dialog.SelectedIndexes = [dialog.ListItems.IndexOf(item)];
        dialog.OnClickYes();
        await adding;
    }

    /// <summary>
    /// Format "N" gives 32 hex digits without hyphens and the first eight are appended, so the
    /// prefix "alice" gives a 13-character name.
    /// </summary>
    private static string UniqueName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];
}
