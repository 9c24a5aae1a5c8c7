using NationalInstruments.Security.Authentication.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// Handles logging in and other operations such as retrieving the permissions of the current user.
    /// </summary>
    public class LoginService : ILoginService
    {
        private readonly IAuthenticatorWrapper _authenticatorWrapper;

        public LoginService(IAuthenticatorWrapper authenticatorWrapper)
        {
            _authenticatorWrapper = authenticatorWrapper;
        }

        /// <summary>
        /// Raised before every login or logout attempt, even one that later fails.
        /// </summary>
        public event EventHandler SessionStateChanging;

        /// <summary>
        /// Raised only after a successful login or a completed logout. A failed or throwing login
        /// raises SessionStateChanging without this event.
        /// </summary>
        public event EventHandler SessionStateChanged;

        public bool LoggedIn => _authenticatorWrapper.LoggedIn;

        public string UserName => _authenticatorWrapper.Username;

        public IEnumerable<Permission> Permissions => _authenticatorWrapper.Permissions;

        /// <summary>
        /// Logs in through the authenticator wrapper.
        /// </summary>
        /// <param name="userName">The username to log in with.</param>
        /// <param name="password">The password of the user to log in with.</param>
        /// <returns><see langword="true"/> if the user logged in successfully; otherwise <see langword="false"/>.</returns>
        public async Task<bool> LogInAsync(string userName, string password)
        {
            // When already logged in, returns true without checking the supplied credentials, and
            // leaves the stored ones unchanged.
            if (LoggedIn)
            {
                return true;
            }

            // The credentials stay on the wrapper whether or not the attempt succeeds.
            _authenticatorWrapper.Username = userName;
            _authenticatorWrapper.Password = password;

            try
            {
                NotifySessionStateChanging();
                bool result = await _authenticatorWrapper.LogInAsync();

                if (result)
                {
                    NotifySessionStateChanged();
                }

                return result;

            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task LogOutAsync()
        {
            // Calling while logged out throws InvalidOperationException before any event is
            // raised.
            if (!LoggedIn)
                throw new InvalidOperationException();

            NotifySessionStateChanging();
            // If this throws, SessionStateChanged is not raised.
            await _authenticatorWrapper.LogOutAsync();

            NotifySessionStateChanged();
        }

        /// <summary>
        /// Updates the local copy of the current users permissions.
        /// </summary>
        public async Task UpdatePermissionsAsync()
        {
            // Only HttpRequestException is swallowed here, and any other exception propagates to
            // the caller.
            try
            {
                await _authenticatorWrapper.UpdatePermissionsAsync();
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // This happens when the NI Authenticator fails to initialize.
                Console.WriteLine("The NI Authenticator Service failed to initialize.");
            }
        }

        private void NotifySessionStateChanging() => SessionStateChanging?.Invoke(this, EventArgs.Empty);

        private void NotifySessionStateChanged() => SessionStateChanged?.Invoke(this, EventArgs.Empty);
    }
}
