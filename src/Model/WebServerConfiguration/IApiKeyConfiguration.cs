using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.WebServerConfiguration
{
    /// <summary> This interface allows settings the Api Key Keys and keys valid window of time.</summary>
    public interface IApiKeyConfiguration
    {
        /// <summary>
        /// Access Key ID used for validation
        /// </summary>
        string AccessId { get; set; }

        /// <summary>
        /// Secret Key ID used for validation
        /// </summary>
        string SecretId { get; set; }

        /// <summary>
        /// Duration of time (in minutes) for which a generated API key remains valid after its creation.
        /// </summary>
        string ValidWindowInMinutes { get; }

        /// <summary>
        /// Updates the underlying MaxValidityInMinutes
        /// </summary>
        void SetValidWindowInMinutes(int minutes);

        /// <summary>
        /// Refreshes the AccessKey or SecretKey properties based on actual contents in the configuration.
        /// </summary>
        /// <returns>A task that represents the asynchronous Refresh operation.</returns>
        Task RefreshAsync();

        /// <summary>
        /// Save all properties changed in the Api Keys configuration to disk.
        /// </summary>
        /// <returns>A task that represents the asynchronous save operation.</returns>
        Task SaveAsync();

        /// <summary>
        /// Generates a new valid and random AccessId using GenerateId
        /// </summary>
        /// <returns>New Valid AccessId</returns>
        string GenerateAccessId();

        /// <summary>
        /// Generates a new valid and random SecretId using GenerateId
        /// </summary>
        /// <returns>New Valid SecretId</returns>
        string GenerateSecretId();
    }
}
