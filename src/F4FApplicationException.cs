using evsaNor.Sync.ConstantValues;
using System;

namespace evsaNor.Sync.Exceptions
{
    /// <summary>
    /// Error of the Web Api, read from the body of a failed reply by <see cref="evsaNor.ApiCommunication2.ResponseMessage"/>.
    /// </summary>
    public class F4FApplicationException : Exception
    {
        public F4FApplicationError ErrorCode { get; }

        public F4FApplicationException(string message, F4FApplicationError errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
