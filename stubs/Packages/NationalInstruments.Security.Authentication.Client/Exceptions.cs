// Stands in for the exceptions and NIAuthOperation of the NI authentication client package.
using System;
using System.Net.Http;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>The operations of the auth-database service.</summary>
    public enum NIAuthOperation
    {
        Download,
        Upload,
        GetAuthTypes,
        SetUserPassword,
    }

    /// <summary>The session lacks the permission for the operation.</summary>
    public class NIAuthAccessForbiddenException : Exception
    {
        public NIAuthAccessForbiddenException(NIAuthOperation operation)
            : base($"Access to {operation} is forbidden.")
        {
            Operation = operation;
        }

        public NIAuthOperation Operation { get; }
    }

    /// <summary>The authentication service, or the item asked for, was not found.</summary>
    public class NIAuthNotFoundException : Exception
    {
        public NIAuthNotFoundException(string message) : base(message) { }
    }

    /// <summary>A request to the device failed with an HTTP error.</summary>
    public class NIAuthHttpRequestException : HttpRequestException
    {
        public NIAuthHttpRequestException(string message, string reasonPhrase) : base(message)
        {
            ReasonPhrase = reasonPhrase;
        }

        public string ReasonPhrase { get; }
    }
}
