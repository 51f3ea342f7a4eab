/*
 * Defines an internal NotImplementedException subtype with the usual constructors: none, a
 * message, a message with an inner exception, and the protected one used by serialization.
 */
using System;
using System.Runtime.Serialization;

namespace MediaManager.Exceptions
{
  internal class MoNotImplementedException : NotImplementedException
  {
    public MoNotImplementedException()
    {
    }

    public MoNotImplementedException(string message) : base(message)
    {
    }

    public MoNotImplementedException(string message, Exception inner) : base(message, inner)
    {
    }

    // for .NET serialization
    protected MoNotImplementedException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
