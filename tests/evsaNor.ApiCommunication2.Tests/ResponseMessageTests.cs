/*
 * Checks how ResponseMessage.SetError reads the body of a failed reply. It covers the error and
 * error_description form that the token endpoint sends, and the InternalErrorCode and Message form
 * in either member order and beside an ExceptionMessage. It also covers text in neither form.
 */
using evsaNor.Sync.ConstantValues;
using System.Net;
using Xunit;

// ApiRequestManager keeps the address and the token in static state shared by every client.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace evsaNor.ApiCommunication2.Tests
{
    public class ResponseMessageTests
    {
        [Fact]
        public void ErrorFormGivesCodeAndDescription()
        {
            // The code arrives as the string "7" and must come out as the number 7, which
            // F4FApplicationError does not name.
            var error = ResponseMessage.SetError("{\"error\":\"7\",\"error_description\":\"Email or Senha is wrong\"}", HttpStatusCode.BadRequest);

            Assert.False(error.IsSuccessed);
            Assert.Equal(HttpStatusCode.BadRequest, error.ERROR_CODE);
            Assert.Equal((F4FApplicationError)7, error.F4FException.ErrorCode);
            Assert.Equal("Email or Senha is wrong", error.F4FException.Message);
        }

        [Theory]
        [InlineData("{\"InternalErrorCode\":3,\"Message\":\"Item not found\"}")]
        [InlineData("{\"Message\":\"Item not found\",\"InternalErrorCode\":3}")]
        [InlineData("{\"Message\":\"Item not found\",\"ExceptionMessage\":\"Sequence contains no elements\",\"InternalErrorCode\":3}")]
        public void InternalErrorCodeFormGivesCodeAndMessageInEitherOrderBesideExceptionMessage(string body)
        {
            var error = ResponseMessage.SetError(body, HttpStatusCode.NotFound);

            Assert.Equal((F4FApplicationError)3, error.F4FException.ErrorCode);
            Assert.Equal("Item not found", error.F4FException.Message);
        }

        [Fact]
        public void OtherBodyIsKeptWithoutException()
        {
            // Plain text gives no F4FException; the text itself is kept in ErrorMessage.
            var error = ResponseMessage.SetError("Service Unavailable", HttpStatusCode.ServiceUnavailable);

            Assert.False(error.IsSuccessed);
            Assert.Null(error.F4FException);
            Assert.Equal(HttpStatusCode.ServiceUnavailable, error.ERROR_CODE);
            Assert.Equal("Service Unavailable", error.ErrorMessage);
        }
    }
}
