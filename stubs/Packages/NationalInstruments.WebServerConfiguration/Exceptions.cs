// Stand in for the exceptions of the NI WebServerConfiguration package, thrown by the settings setters.
using System;

namespace NationalInstruments.WebServerConfiguration
{
    /// <summary>SSL is enabled but no certificate is chosen.</summary>
    public class CertificateRequiredException : Exception
    {
        public CertificateRequiredException(string message) : base(message) { }
    }

    public class InvalidCharactersException : Exception
    {
        public InvalidCharactersException(string message) : base(message) { }
    }

    public class InvalidCharactersInVirtualHostException : Exception
    {
        public InvalidCharactersInVirtualHostException(string message) : base(message) { }
    }

    public class VirtualHostNameAlreadyExistsException : Exception
    {
        public VirtualHostNameAlreadyExistsException(string message) : base(message) { }
    }

    public class VirtualHostPortAlreadyInUseException : Exception
    {
        public VirtualHostPortAlreadyInUseException(string message) : base(message) { }
    }

    public class VirtualHostPortOutOfRangeException : Exception
    {
        public VirtualHostPortOutOfRangeException(string message) : base(message) { }
    }

    /// <summary>The address is not IPv4. Deliberately not a FormatException: the page tests those first.</summary>
    public class VirtualHostInvalidIpAddressFamilyException : Exception
    {
        public VirtualHostInvalidIpAddressFamilyException(string message) : base(message) { }
    }

    public class VirtualHostInvalidIpFormatException : Exception
    {
        public VirtualHostInvalidIpFormatException(string message) : base(message) { }
    }
}
