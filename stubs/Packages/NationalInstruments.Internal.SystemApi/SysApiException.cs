// Stands in for SysApiException of the NI System API package (NationalInstruments.Internal.SystemApi).
using System;

namespace NationalInstruments.Internal.SystemApi
{
    /// <summary>The system API service could not be reached or gave no usable answer.</summary>
    public class SysApiException : Exception
    {
        public SysApiException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
