/*
 * Provides an exception type with the standard constructors: none, a message, a message with an
 * inner exception, and the protected serialization constructor that goes with the Serializable
 * attribute.
 */
using System;
 
namespace MediaManager.Reorganize
{
    [Serializable]
    public class RuleNameException : Exception
    {
        public RuleNameException() { }
        public RuleNameException(string message) : base(message) { }
        public RuleNameException(string message, Exception inner) : base(message, inner) { }
        protected RuleNameException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
