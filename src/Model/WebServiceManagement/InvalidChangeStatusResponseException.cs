/*
 * Exception thrown when the server answers a status-change command with a nonzero result code.
 */
using NationalInstruments.WebConfiguration.Resources;
using System;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    public class InvalidChangeStatusResponseException : Exception
    {
        /// <summary>
        /// The parameterless form supplies the localized default message, so callers need not pass
        /// any text.
        /// </summary>
        public InvalidChangeStatusResponseException() : this(LocalizedStrings.WebServicesManagementPage_InvalidChangeStatusResponseMessage)
        {
        }

        public InvalidChangeStatusResponseException(string message) : base(message)
        {
        }

        public InvalidChangeStatusResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
