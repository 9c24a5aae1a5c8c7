/*
 * Starts the Blazor WebAssembly client: it registers the app's services, builds the host, awaits a
 * fixed sequence of service initializations and only then starts rendering. AddServices sets two
 * HTTP clients to the host's base address, with caching disabled and cookie headers cleared,
 * registers the model services, and uses private extension helpers to register the view models of
 * each page group. Services registered here with AddSingleton share one instance across the app,
 * so the objects initialized in InitializeServicesAsync are the same ones the pages later receive.
 * EnumerableExtensions adds an IndexOf that works on any sequence.
 */
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.Model.WebServerConfiguration;
using NationalInstruments.WebConfiguration.Model.WebServiceManagement;
using NationalInstruments.WebConfiguration.Resources;
using NationalInstruments.WebConfiguration.View.CompileFarm;
using NationalInstruments.WebConfiguration.View;
using NationalInstruments.WebConfiguration.View.SecurityConfiguration;
using NationalInstruments.WebConfiguration.View.WebServerConfiguration;
using NationalInstruments.WebConfiguration.View.WebServiceManagement;
using NationalInstruments.WebConfiguration.ViewModel;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Smart.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.ViewModel.CompileFarm;
using NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration;
using NationalInstruments.WebConfiguration.ViewModel.WebServicesManagement;
using NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration;
using NationalInstruments.Security.Authentication.Client;
using Tewr.Blazor.FileReader;

namespace NationalInstruments.WebConfiguration
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            // Mounts the root App component on the page element matched by the selector "app".
            builder.RootComponents.Add<App>("app");
            // The host's base address becomes the BaseAddress of both HTTP clients, so relative
            // request URIs resolve against the server that delivered the app.
            builder.Services.AddServices(new Uri(builder.HostEnvironment.BaseAddress));
            
            // Services can only be resolved after Build; the initialization below runs against
            // this provider before the UI starts, so pages first render with those services
            // already initialized.
            var host = builder.Build();
            // Initialize services which implement the InitializeAsync pattern (awaits expected from local service providers)
            await InitializeServicesAsync(host.Services);
            // Starts rendering; every initialization step above has finished by now because each
            // call was awaited.
            await host.RunAsync();
        }

        /// <summary>
        /// Registers the app's services; the clients talk to the web server at the base address.
        /// </summary>
        internal static void AddServices(this IServiceCollection services, Uri baseAddress)
        {
            // The factory runs once, on first resolution, and the same client is handed to every
            // consumer afterwards, so the header changes apply to every request it sends.
            services.AddSingleton(sp =>
            {
                var httpClient = new System.Net.Http.HttpClient { BaseAddress = baseAddress };
                ModifyDefaultHeadersForNIAuthenticator(httpClient);
                return httpClient;
            });
            // Do the same for the cross origin client used in requests to establish login sessions
            services.AddSingleton(sp =>
            {
                // The lambda returns CrossOriginHttpClient, so this registers that type as its own
                // service rather than replacing the plain HttpClient registration above.
                var httpClient = new Model.Core.CrossOriginHttpClient { BaseAddress = baseAddress };
                // Cross origin httpClient needs CacheControl correct for NIAuth services to work.
                ModifyDefaultHeadersForNIAuthenticator(httpClient);
                return httpClient;
            });

            services.AddSingleton<ILoginService, LoginService>();
            // Add an interface for NIAuthservice to be mocked in tests
            services.AddSingleton<IAuthenticatorWrapper, NIAuthenticatorService>();
            services.AddSingleton<ISystemApiService, SystemApiService>();
            services.AddSingleton<IDeviceInformationService, DeviceInformationService>();
            services.AddSingleton<IAuthenticatorServiceClient, NIAuthenticatorServiceClient>();
            services.AddSingleton<IAuthenticatorDatabaseService, NIAuthenticatorDatabaseService>();
            services.AddSingleton<IWebServerConfiguration, NIWebServerConfiguration>();
            services.AddSingleton<IWebServiceManager, WebServiceManager>();
            services.AddSingleton<IApiKeyConfiguration, NIApiKeyConfiguration>();
            services.AddSingleton<IFileInputService, FileInputService>();
            
            services.AddCompileFarm();
            
            services.AddSmart();
            services.AddLocalization();
            // Registered as singletons, so every component that injects the navigation menu or top
            // bar view model sees the same state.
            services.AddSingleton<NavigationMenuViewModel>();
            services.AddSingleton<TopBarViewModel>();
            services.AddDialogViewModels();
            services.AddSecurityPages();
            services.AddWebServerPages();
            services.AddWebServicePages();
            services.AddSingleton<ApplicationReload>();
            services.AddSingleton<CoreServiceProvider>();
            services.AddSingleton<SecurityConfigurationServiceProvider>();
            services.AddSingleton<WebServerConfigurationServiceProvider>();
            services.AddSingleton<CookieAccess, JavaScriptDocumentCookieAccess>();
            services.AddFileReaderService(options => options.UseWasmSharedBuffer = true);
            License.Key = "YOUR-SMART-BLAZOR-LICENSE-KEY";
        }

        /// <summary>
        /// Changes DefaultRequestHeaders, which are added to every request sent by the client;
        /// removing Cookie does nothing when no such header is set.
        /// </summary>
        private static void ModifyDefaultHeadersForNIAuthenticator(System.Net.Http.HttpClient client)
        {
            // Disable session caching
            client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() { NoCache = true };
            // Remove any predetermined cookies that don't belong to us
            client.DefaultRequestHeaders.Remove("Cookie");
        }
        
        /// <summary>
        /// Registers the compile farm client service together with the view models for its job,
        /// worker and console pages; the client service is initialized at startup in
        /// InitializeServicesAsync.
        /// </summary>
        private static void AddCompileFarm(this IServiceCollection services)
        {
            services.AddSingleton<ICompileFarmClientService, CompileFarmClientService>();
            services.AddSingleton<PendingJobsPageViewModel>();
            services.AddSingleton<RunningJobsPageViewModel>();
            services.AddSingleton<CompletedJobsPageViewModel>();
            services.AddSingleton<WorkersPageViewModel>();
            services.AddSingleton<CompileFarmConsoleViewModel>();
        }
        
        private static void AddSecurityPages(this IServiceCollection services)
        {
            services.AddSingleton<UsersPageViewModel>();
            services.AddSingleton<GroupsPageViewModel>();
            services.AddSingleton<PermissionsPageViewModel>();
            services.AddSingleton<SecurityConfigurationNavigationGroupViewModel>();
        }

        private static void AddWebServerPages(this IServiceCollection services)
        {
            services.AddSingleton<ServersPageViewModel>();
            services.AddSingleton<ApiKeysPageViewModel>();
            services.AddSingleton<CertificatesPageViewModel>();
            services.AddSingleton<WebServerConfigurationNavigationGroupViewModel>();
        }
        
        private static void AddWebServicePages(this IServiceCollection services)
        {
            services.AddSingleton<WebServiceManagementPageViewModel>();
            services.AddSingleton<WebServiceManagementNavigationGroupViewModel>();
        }

        /// <summary>
        /// Awaits each step before starting the next, in this order: authenticator, device
        /// information, compile farm client, then the login service's permission update, which
        /// therefore runs after the others are initialized. GetService returns null for an
        /// unregistered type, so the provider must come from a collection set up by AddServices or
        /// the first call throws.
        /// </summary>
        internal static async Task InitializeServicesAsync(IServiceProvider services)
        {
            var authenticatorControl = services.GetService<IAuthenticatorWrapper>();
            await authenticatorControl.InitializeAsync();
            var deviceInformationService = services.GetService<IDeviceInformationService>();
            await deviceInformationService.InitializeAsync();
            var compileFarmClientService = services.GetService<ICompileFarmClientService>();
            await compileFarmClientService.InitializeAsync();
            var loginService = services.GetService<ILoginService>();
            await loginService.UpdatePermissionsAsync();
        }

        /// <summary>
        /// Registered as singletons, so each dialog keeps one view model instance for the app's
        /// lifetime.
        /// </summary>
        private static void AddDialogViewModels(this IServiceCollection services)
        {
            services.AddSingleton<LoginDialogViewModel>();
            services.AddSingleton<ErrorDialogViewModel>();
            services.AddSingleton<ListBoxDialogViewModel>();
            services.AddSingleton<MessageBoxDialogViewModel>();
            services.AddSingleton<ChangePasswordDialogViewModel>();
            services.AddSingleton<RestartDialogViewModel>();
            services.AddSingleton<ProgressDialogViewModel>();
            services.AddSingleton<AddCertificateDialogViewModel>();
            services.AddSingleton<DialogViewModelProvider>();
        }
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Uses the list's own IndexOf when the sequence is an IList&lt;T&gt;, which includes
        /// arrays; otherwise it enumerates and compares with EqualityComparer&lt;T&gt;.Default,
        /// returning the position of the first match or -1. For a non-list sequence yielding 5, 7,
        /// 7, searching for 7 returns 1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> items, T itemToFind)
        {
            if (items is IList<T> list)
            {
                return list.IndexOf(itemToFind);
            }
            
            // Counts the items already passed, so it equals the position of the current item when
            // a match is found.
            var foundIndex = 0;
            foreach (var item in items)
            {
                if (EqualityComparer<T>.Default.Equals(itemToFind, item))
                {
                    return foundIndex;
                }
                ++foundIndex;
            }
            return -1;
        }
    }
}
