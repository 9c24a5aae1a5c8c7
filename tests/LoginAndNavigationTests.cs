/*
 * Drives logging in and out, the permission refresh, the navigation menu's unsaved-changes prompt
 * and the top bar's help menu through the services that TestApp.StartAsync registers in this
 * context. The login test counts SessionStateChanged events, and the prompt test answers the
 * message box in three ways (close, no, yes) while the prompt task is still pending. The top-bar
 * test captures standard error around the host-name item, so it can show that the click writes
 * nothing. The classes here all join DeviceCollection, so xUnit never runs them in parallel, and
 * names get a random suffix so runs do not collide.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.ViewModel;
using NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration;
using Xunit;

namespace NationalInstruments.WebConfiguration.Tests;

/// <summary>
/// Logging in and out through the app's login service and the stand-in's auth service, and the navigation
/// menu's question before it leaves a page with unsaved changes.
/// </summary>
[Collection(DeviceCollection.Name)]
public class LoginAndNavigationTests : BunitContext
{
    [Fact]
    public async Task LogInRefusesAWrongPasswordThenLogsInAndOut()
    {
        // Unlike the other tests, this one passes no user name; the login service it returns is
        // what every assertion below drives.
        var login = await TestApp.StartAsync(this);
        var changes = 0;
        // The assertion at the end expects exactly two events across one refused login, one
        // successful login, two permission refreshes and one logout.
        login.SessionStateChanged += (s, e) => changes++;

        Assert.False(await login.LogInAsync("admin", "wrong"));
        Assert.False(login.LoggedIn);
        Assert.DoesNotContain(login.Permissions, p => p.Name == "SetDB");
        Assert.Equal(0, changes);

        // The empty password is accepted for admin, while "wrong" above was refused.
        Assert.True(await login.LogInAsync("admin", string.Empty));
        Assert.True(login.LoggedIn);
        Assert.Equal("admin", login.UserName);
        // The permissions are read again through the session the login opened.
        await login.UpdatePermissionsAsync();
        Assert.Contains(login.Permissions, p => p.Name == "SetDB");

        await login.LogOutAsync();
        Assert.False(login.LoggedIn);
        // After logout the refresh must drop SetDB again, so the permissions follow the current
        // session and do not stay from the login.
        await login.UpdatePermissionsAsync();
        Assert.DoesNotContain(login.Permissions, p => p.Name == "SetDB");
        Assert.Equal(2, changes);
    }

    [Fact]
    public async Task LeavingADirtyPageAsksThenCancelStaysNoRevertsYesSaves()
    {
        // Logged in as admin, which the database edits and the Users page below need.
        await TestApp.StartAsync(this, "admin");
        var database = Services.GetRequiredService<IAuthenticatorDatabaseService>();
        // Reverts to the saved state before adding the user, so the save below is made from a
        // fresh copy.
        await database.RevertAsync();
        // Eight hex digits from a new GUID keep the name unique across runs.
        var user = database.NewUser("erin" + Guid.NewGuid().ToString("N")[..8], string.Empty);
        user.Comments = "first";
        await database.SaveAsync();
        var page = Services.GetRequiredService<UsersPageViewModel>();
        await page.InitializeAsync();
        page.SelectUserByName(user.Name);
        var menu = Services.GetRequiredService<NavigationMenuViewModel>();
        var messageBox = Services.GetRequiredService<MessageBoxDialogViewModel>();

        // A clean page lets navigation go ahead at once without opening the message box.
        Assert.True(await menu.PromptForUnsavedChangesAsync(page));
        Assert.False(messageBox.IsOpened);

        await page.SetSelectedCommentsAsync("draft");
        // Editing the comments marks the page dirty and reports it to the browser through the
        // setIsDirty JS call with true.
        Assert.Contains(JSInterop.Invocations["setIsDirty"], i => (bool)i.Arguments[0]);
        // Closing the message box without an answer cancels.
        var leaving = menu.PromptForUnsavedChangesAsync(page);
        // The prompt task stays pending while the box is open, which lets the test answer it
        // before awaiting.
        Assert.True(messageBox.IsOpened);
        messageBox.IsOpened = false;
        Assert.False(await leaving);
        Assert.True(page.IsDirty);

        leaving = menu.PromptForUnsavedChangesAsync(page);
        // No leaves without saving: the page is reverted, so the comments go back to the saved
        // "first".
        messageBox.OnClickNo();
        Assert.True(await leaving);
        Assert.False(page.IsDirty);
        Assert.Equal("first", page.SelectedComments);

        await page.SetSelectedCommentsAsync("kept");
        leaving = menu.PromptForUnsavedChangesAsync(page);
        // Yes saves before leaving; the database revert that follows reloads it and shows that
        // "kept" was stored.
        messageBox.OnClickYes();
        Assert.True(await leaving);
        Assert.False(messageBox.IsOpened);
        await database.RevertAsync();
        Assert.Equal("kept", database.Users.Single(u => u.Name == user.Name).Comments);
    }

    [Fact]
    public async Task TopBarOpensHelpTopicsInANewTabAndIgnoresTheHostNameQuietly()
    {
        await TestApp.StartAsync(this);
        var topBar = Render<TopBar>();
        var topic = Services.GetRequiredService<TopBarViewModel>().HelpTopics.First();

        // InvokeAsync runs the handler on the renderer's dispatcher, as a click would.
        await topBar.InvokeAsync(() => topBar.Instance.OnMenuItemClickedAsync(topic.Identifier));
        var open = Assert.Single(JSInterop.Invocations["open"]);
        // A help topic goes to the JS "open" call with its address and "_blank", which opens a new
        // tab.
        Assert.Equal(new object[] { topic.Address, "_blank" }, open.Arguments);

        var error = new StringWriter();
        var standardError = Console.Error;
        // Standard error is swapped for a StringWriter, and the finally block restores it even if
        // the click throws.
        Console.SetError(error);
        try
        {
            await topBar.InvokeAsync(() => topBar.Instance.OnMenuItemClickedAsync(TopBar.TargetNameMenuItemId));
        }
        finally
        {
            Console.SetError(standardError);
        }
        // There is still only one open call, so the host-name item opened nothing.
        Assert.Single(JSInterop.Invocations["open"]);
        Assert.Empty(error.ToString());
    }
}
