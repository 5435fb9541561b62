/*
 * Turns a failed HTTP response body into a ResponseMessage and, where possible, an
 * F4FApplicationException. SetError trims the text and hands it to Deserialize, which picks a
 * parser by checking for the lowercase substring "error". Both parsers strip braces and quotes and
 * then split on commas and colons instead of parsing JSON. ResponseMessage<T> carries the payload
 * for successful calls.
 */
using evsaNor.Sync.ConstantValues;
using evsaNor.Sync.Exceptions;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;

namespace evsaNor.ApiCommunication2
{
    public class ResponseMessage
    {
        public string ErrorMessage { get; set; }

        public bool IsSuccessed { get; set; }

        public HttpStatusCode ERROR_CODE { get; set; }

        public F4FApplicationException F4FException { get; set; }

        /// <summary>
        /// A new instance counts as a success with an empty message until SetError or an
        /// initializer changes it.
        /// </summary>
        public ResponseMessage()
        {
            this.ErrorMessage = "";
            this.IsSuccessed = true;
        }

        /// <summary>
        /// For example, {"error":"SYSTEM_ERROR","message":"Timeout"} becomes
        /// error:SYSTEM_ERROR,message:Timeout.
        /// </summary>
        private static string NormalizeMessage(string errorMessage)
        {
            errorMessage = errorMessage
                .Replace("{", string.Empty)
                .Replace("}", string.Empty).Replace("\"", string.Empty);
            return errorMessage;
        }
        private static F4FApplicationError GetErrorCode(string errorMessage)
        {
            var errorCode = F4FApplicationError.SYSTEM_ERROR;

            var messages = NormalizeMessage(errorMessage).Split(',');

            // With only one segment the code stays SYSTEM_ERROR. Otherwise the text after the
            // first colon of the first segment is parsed as an enum member name, and Enum.Parse
            // throws if no member has that name.
            if (messages.Length > 1)
            {
                errorCode = (F4FApplicationError)Enum.Parse(typeof(F4FApplicationError),
             messages[0].Split(':')[1]);
            }

            return errorCode;
        }
        private static string GetErrorMessage(string errorMessage)
        {
            var normalizedMessage = NormalizeMessage(errorMessage);
            var message = string.Empty;

            var messages = normalizedMessage.Split(',');
            if (messages.Length > 1)
            {
                // The split limit of 2 keeps any later colons inside the message text. For the
                // example above this gives "Timeout".
                message = messages[1].Split(new[] { ':' }, 2)[1];
            }

            return message;
        }
        private static F4FApplicationException Deserialize(string errorMessage)
        {
            F4FApplicationException result = null;
            // The check is case-sensitive, so a body whose only key is InternalErrorCode falls
            // through to the else branch.
            if (errorMessage.Contains("error"))
            {
                var errorCode = GetErrorCode(errorMessage);
                result = new F4FApplicationException(GetErrorMessage(errorMessage), errorCode);
            }
            else
            {
                var messages = NormalizeMessage(errorMessage).Split(',');
                // SingleOrDefault throws if more than one segment contains the key. Here the value
                // is numeric and is cast to the enum instead of being parsed by name.
                var codeField = messages.SingleOrDefault(p => p.Contains("InternalErrorCode"));
                if (codeField != null)
                {
                    F4FApplicationError errorCode = (F4FApplicationError)int.Parse(codeField.Split(':')[1]);

                    var message = string.Empty;
                    // Matches only a key that is exactly Message after trimming. If none is found,
                    // the exception gets an empty message.
                    var messageField = messages.SingleOrDefault(p => p.Split(':')[0].Trim() == "Message");
                    if (messageField != null)
                    {
                        message = messageField.Split(new[] { ':' }, 2)[1];
                    }
                    result = new F4FApplicationException(message, errorCode);
                }
            }
            // Stays null when neither branch recognizes the body.
            return result;
        }
        public static ResponseMessage SetError(string errorMessage, HttpStatusCode errorCode)
        {
            // Strips backslashes and quotes from both ends, for a body that arrives as an escaped
            // JSON string. ErrorMessage stores this trimmed text.
            errorMessage = errorMessage.Trim(new char[2] { '\\', '"' });

            var f4fEx = Deserialize(errorMessage);

            return new ResponseMessage { ERROR_CODE = errorCode, IsSuccessed = false, ErrorMessage = errorMessage, F4FException = f4fEx };

        }
    }

    public class ResponseMessage<T> : ResponseMessage
    {
        /// <summary>
        /// Typed as object, not T, so SetSuccess accepts any value without a type check.
        /// </summary>
        public object Data { get; set; }

        public static ResponseMessage<T> SetSuccess(object data)
        {
            return new ResponseMessage<T> { IsSuccessed = true, Data = data };
        }
    }
}
