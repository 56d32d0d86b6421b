/*
 * Serializable exception with only a parameterless constructor; it carries no value or message.
 */
using System;

namespace BusinessObjects.Bridges.Plugin.Common.Tools.Exceptions
{
    [Serializable]
    internal class ValueDoesntExistException: Exception
    {
        public ValueDoesntExistException()
            : base() { }

    }
}
