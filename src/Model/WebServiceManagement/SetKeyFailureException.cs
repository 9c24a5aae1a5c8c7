/*
 * Raised when writing the WS API key to the device fails. WSAPIKey.SetKeyAsync wraps every
 * underlying failure in it.
 */
using System;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    public class SetKeyFailureException : Exception
    {
        /// <summary>
        /// Supplies a fixed message around the wrapped cause.
        /// </summary>
        public SetKeyFailureException(Exception innerException) 
            : base("There was an error setting the API key.", innerException) {
        }
        public SetKeyFailureException() {
        }

        public SetKeyFailureException(string message) : base(message) {
        }

        public SetKeyFailureException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
