/*
 * An internal Exception subclass that only forwards its message to the base.
 */
using System;

namespace Realms.Exceptions
{
    class ManagedExceptionDuringMigrationException : Exception
    {
        public ManagedExceptionDuringMigrationException(string message) : base(message)
        {
        }
    }
}
