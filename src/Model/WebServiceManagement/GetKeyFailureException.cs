/*
 * Raised when reading the WS API key from the device fails. WSAPIKey.GetKeyAsync wraps every
 * underlying failure in it.
 */
using System;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    public class GetKeyFailureException : Exception
    {
        /// <summary>
        /// Supplies a fixed message around the wrapped cause.
        /// </summary>
        public GetKeyFailureException(Exception innerException) 
            : base("Failed to acquire WS API key.", innerException) {
        }
        public GetKeyFailureException() {
        }

        public GetKeyFailureException(string message) : base(message) {
        }

        public GetKeyFailureException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
