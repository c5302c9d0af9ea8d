/*
 * Signals a null or inconsistent value inside a matcher criteria operation.
 */
using System;

namespace PearlsPeril.Shared.Matcher
{
    public class CriteriaOperationInvalidValueException : Exception
    {
        public CriteriaOperationInvalidValueException(string message) : base(message) { }
    }
}
