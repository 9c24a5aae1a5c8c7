using System;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary>Exception for errors in NIFarm Service response.</summary>
    public class CompileFarmException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="CompileFarmException"/> class.</summary>
        public CompileFarmException(ResponseArgs response)
            : base(response.Reason)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="CompileFarmException"/> class.</summary>
        public CompileFarmException()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="CompileFarmException"/> class.</summary>
        public CompileFarmException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="CompileFarmException"/> class.</summary>
        public CompileFarmException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
