/*
 * An exception type whose only addition is a message constructor.
 */
using System;

namespace Encore.CoreExceptions
{
    public class EncoreException : Exception
    {
        public EncoreException(string message) : base(message)
        {
        }
    }
}
