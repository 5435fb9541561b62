namespace evsaNor.ApiCommunication2
{
    using System;
    /// <summary>
    /// Name Space     : <see cref="evsaNor.ApiCommunication2"/><br></br>
    /// Class Name     : <see cref="WebApiHttpClient"/><br></br>
    /// Purpose        : Class that works as a client for Web Api; this class is responsible for all HTTP methods that will be used in the whole system;<br></br>
    /// </summary>
    public class WebApiHttpClient : System.Net.Http.HttpClient
    {
        #region properties
        /// <summary>
        /// Holds the error of the most recent call only. Every request clears it before sending, so
        /// it is null after a success. It is also null after a 401, because that reply throws
        /// before any error is recorded. One instance running calls at the same time will overwrite
        /// it.
        /// </summary>
        public ResponseMessage Error { get; set; }
        #endregion

        #region constructors

        /// <summary>
        /// Constructor that doesn't care about the Api Prefix
        /// </summary>
        /// <param name="baseAdress"></param>
        public WebApiHttpClient(string baseAdress)
        {
            // ApiRequestManager is reached through its type name, so the address is kept in static
            // state and shared by every client instance, not just this one. No API address is set
            // here, so GetFullAddress falls back to the base address unless another instance
            // already set one.
            ApiRequestManager.SetBaseAddress(baseAdress);
        }

        /// <summary>
        /// Constructor that cares about Api Prefix.<br></br>
        /// Use this constructor when you want to set a token in your application
        /// </summary>
        /// <param name="baseAddress">Address base for the Web Api Communication e.g.: http://IP:PORT</param>
        /// <param name="apiPrefix">Api Prefix name e.g.: api/v0.0</param>
        public WebApiHttpClient(string baseAddress, string apiPrefix)
        {
            // A null base address is stored as an empty string.
            ApiRequestManager.SetBaseAddress(baseAddress ?? "");
            ApiRequestManager.SetApiAddress(baseAddress + "/" + apiPrefix);
        }

        #endregion

        #region private
        /// <summary>
        /// Set the heading of the request with the token when it's defined;
        /// </summary>
        /// <param name="msg"></param>
        private void TryAppendTokenToRequest(System.Net.Http.HttpRequestMessage msg)
        {
            // The token is shared state, so a login or logout on any instance changes the header
            // for every later request. It is added only when a token is present, and the value is
            // sent exactly as the cast produces it.
            if (ApiRequestManager.TOKEN != null)
                msg.Headers.Add("Authorization", (string)ApiRequestManager.TOKEN);
            // Clearing here, just before the send, means Error never carries over from an earlier
            // call.
            ClearErrorInfo();
        }

        /// <summary>
        /// Receives a Response Message and validates it; 
        /// It throws a exception when the request is unauthorized
        /// </summary>
        /// <param name="response"></param>
        private void ValidateResponse(System.Net.Http.HttpResponseMessage response)
        {
            // Only 401 throws. Every other failing status is left to the caller, which records it
            // in Error and returns ReturnNothing.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                throw new System.UnauthorizedAccessException();
        }

        /// <summary>
        /// Method that clears the registry of the last error that happened in this class
        /// </summary>
        private void ClearErrorInfo()
        {
            Error = null;
        }
        #endregion

        #region public
        /// <summary>
        /// Logout method invalidates the Web Api Authentication token;
        /// </summary>
        public void Logout()
        {
            // This clears the shared token, so requests from every instance go out without the
            // Authorization header from now on.
            ApiRequestManager.TOKEN = null;
        }

        /// <summary>
        /// Receives the Path of the request in the parameter and returns the full address of the 
        /// request, using the base address of the web api;
        /// </summary>
        public string GetFullAddress(string path) =>
            (new Uri(new Uri((!string.IsNullOrWhiteSpace(ApiRequestManager.ApiAddress) ? ApiRequestManager.ApiAddress : ApiRequestManager.BaseAddress) + "/"), path ?? "")).ToString();

        /// <summary>
        /// HTTP GET Method packgaed to use API convention models 'ResponseMessage' and asynced await
        /// </summary>
        /// <typeparam name="T">Response type of this GET Call</typeparam>
        /// <param name="path">Path to the web api method e.g.: "api/users/" </param>
        /// <returns>Returns Response data from the call serialized into T type</returns>
        public virtual async System.Threading.Tasks.Task<T> GetAsync<T>(string path) => await System.Threading.Tasks.Task.Run(async () =>
        {
            // The whole call runs inside Task.Run, so the blocking reads of .Result further down
            // happen on a thread-pool thread and not on the caller's context.
            System.Net.Http.HttpRequestMessage msg = new System.Net.Http.HttpRequestMessage(
                new System.Net.Http.HttpMethod("GET"), GetFullAddress(path));

            TryAppendTokenToRequest(msg);

            System.Net.Http.HttpResponseMessage res = await this.SendAsync(msg).ConfigureAwait(false);

            // This check comes before the body is read, so a 401 throws without setting Error.
            ValidateResponse(res);

            System.Threading.Tasks.Task<string> task = res.Content.ReadAsStringAsync();

            if (!res.IsSuccessStatusCode)
            {
                // Error is set from the raw response body together with the status code.
                Error = ResponseMessage.SetError(task.Result, res.StatusCode);
                return ApiRequestManager.ReturnNothing<T>();
            }

            ResponseMessage<T> resultado = ResponseMessage<T>.SetSuccess(task.Result);

            // Only the Data part of the wrapped response is deserialized into T. If Data is null,
            // ToString throws here; this overload has no null guard.
            return ApiRequestManager.Deserialize<T>(resultado.Data.ToString());
        }).ConfigureAwait(false);

        /// <summary>
        /// HTTP POST method special for authenticating users, updates Token property of 'ApiRequestManager' after success
        /// </summary>
        /// <typeparam name="TResponse">Response type of this HTTP methodLogin call</typeparam>
        /// <param name="path">Path to the web api method e.g.: "api/users" </param>
        /// <param name="formData">Credentials to use in the authentication of this user e.g.: new Dictionary<string, string> { {"Email", Email}, {"Senha", Senha} </param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<TResponse> PostForm<TResponse>(string path, System.Collections.Generic.Dictionary<string, string> formData) => await System.Threading.Tasks.Task.Run(async () =>
        {
            // The credentials are sent as form fields, e.g. Email and Senha, and not as JSON.
            System.Net.Http.FormUrlEncodedContent encodedContent = new System.Net.Http.FormUrlEncodedContent(formData);
            // This address is built from BaseAddress with a plain slash, not through
            // GetFullAddress. The API prefix is therefore never applied to this call, and no null
            // fallback is used for path.
            System.Net.Http.HttpRequestMessage requestMessage = new System.Net.Http.HttpRequestMessage(
                    new System.Net.Http.HttpMethod("POST"),
                    $"{ApiRequestManager.BaseAddress}/{path}")
            { Content = encodedContent };

            // Any token already held is still attached, so a second login sends the old token with
            // it.
            TryAppendTokenToRequest(requestMessage);

            System.Net.Http.HttpResponseMessage response = await this.SendAsync(requestMessage).ConfigureAwait(false);
            ValidateResponse(response);

            System.Threading.Tasks.Task<string> taskLines = response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                Error = ResponseMessage.SetError(taskLines.Result, response.StatusCode);
                return ApiRequestManager.ReturnNothing<TResponse>();
            }

            // The token is replaced only after a successful status, and it is read from the whole
            // body. The result for the caller is read from Data further down. The order matters:
            // the token must be stored before Data is deserialized, otherwise a throw there would
            // lose the login.
            ApiRequestManager.TOKEN = ApiRequestManager.Deserialize<LoginTokenContract>(taskLines.Result);
            ResponseMessage<TResponse> resultado = ResponseMessage<TResponse>.SetSuccess(taskLines.Result);
            return ApiRequestManager.Deserialize<TResponse>(resultado.Data.ToString());
        }).ConfigureAwait(false);

        /// <summary>
        /// HTTP POST method packaged and customized to user convention models 'ResponseMessage' and asynced await 
        /// </summary>
        /// <typeparam name="T">Response type of this HTTP POST call</typeparam>
        /// <param name="path">Path to the web api method e.g.: "api/users" </param>
        /// <param name="objToSend">Object that is being send to Web Api</param>
        /// <returns>Returns response data from the call serialized into 'T' type</returns>
        public virtual async System.Threading.Tasks.Task<T> PostAsyncStreamed<T>(string path, object objToSend) => await System.Threading.Tasks.Task.Run(async () =>
        {
            // The object is sent as a byte array, and the reply is read as raw bytes. A failure's
            // body is recorded in Error as text, as in the other calls.
            System.Net.Http.ByteArrayContent content = ApiRequestManager.BuildMessageContentByteArray(objToSend);
            System.Net.Http.HttpRequestMessage requestMessage = new System.Net.Http.HttpRequestMessage(
                    new System.Net.Http.HttpMethod("POST"),
                    GetFullAddress(path))
            { Content = content };

            TryAppendTokenToRequest(requestMessage);

            System.Net.Http.HttpResponseMessage response =
                 await this.SendAsync(requestMessage).ConfigureAwait(false);

            ValidateResponse(response);

            byte[] body = await response.Content.ReadAsByteArrayAsync();

            if (!response.IsSuccessStatusCode)
            {
                Error = ResponseMessage.SetError(System.Text.Encoding.UTF8.GetString(body), response.StatusCode);
                return ApiRequestManager.ReturnNothing<T>();
            }

            // The whole body is deserialized directly, not only a Data member.
            return ApiRequestManager.DeserializeBigData<T>(body);
        }).ConfigureAwait(false);

        /// <summary>
        /// HTTP POST method packaged and customized to user convention models 'ResponseMessage' and asynced await 
        /// </summary>
        /// <typeparam name="T">Response type of this HTTP POST call</typeparam>
        /// <param name="path">Path to the web api method e.g.: "api/users" </param>
        /// <param name="objToSend">Object that is being send to Web Api</param>
        /// <returns>Returns response data from the call serialized into 'T' type</returns>
        public virtual async System.Threading.Tasks.Task<T> PostAsync<T>(string path, object objToSend) => await System.Threading.Tasks.Task.Run(async () =>
        {
            // The object is serialized into string content by ApiRequestManager.
            System.Net.Http.StringContent content = ApiRequestManager.BuildMessageContent(objToSend);
            System.Net.Http.HttpRequestMessage requestMessage = new System.Net.Http.HttpRequestMessage(
                    new System.Net.Http.HttpMethod("POST"),
                    GetFullAddress(path))
            { Content = content };

            TryAppendTokenToRequest(requestMessage);

            System.Net.Http.HttpResponseMessage response =
                 await this.SendAsync(requestMessage).ConfigureAwait(false);

            ValidateResponse(response);

            System.Threading.Tasks.Task<string> taskLines = response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                Error = ResponseMessage.SetError(taskLines.Result, response.StatusCode);
                return ApiRequestManager.ReturnNothing<T>();
            }

            ResponseMessage<T> resultado =
                ResponseMessage<T>.SetSuccess(taskLines.Result);
            return ApiRequestManager.Deserialize<T>(resultado.Data.ToString());
        }).ConfigureAwait(false);

        /// <summary>
        /// HTTP PUT method packaged and customized to user convention models 'ResponseMessage' and asynced await <br>
        /// Use this function ONLY if the object you want to update does NOT contain its own Id <br>
        /// If it does contain its own Id, use 'PutAllAsync'<br></br>
        /// </summary>
        /// <typeparam name="T">Response type of this HTTP PUT call</typeparam>
        /// <param name="path">Path to the web api method e.g.: "api/users" </param>
        /// <param name="objToSend"></param>
        /// <returns>Returns response data from the call serialized into 'T' type</returns>
        public virtual async System.Threading.Tasks.Task<T> PutAsync<T>(string path, object objToSend) => await System.Threading.Tasks.Task.Run(async () =>
        {
            // This overload takes an untyped object, and its address has no id added.
            System.Net.Http.StringContent content = ApiRequestManager.BuildMessageContent(objToSend);
            System.Net.Http.HttpRequestMessage requestMessage = new System.Net.Http.HttpRequestMessage(
                    new System.Net.Http.HttpMethod("PUT"),
                    GetFullAddress(path))
            { Content = content };

            TryAppendTokenToRequest(requestMessage);

            System.Net.Http.HttpResponseMessage response =
                 await this.SendAsync(requestMessage).ConfigureAwait(false);

            ValidateResponse(response);

            System.Threading.Tasks.Task<string> taskLines = response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                Error = ResponseMessage.SetError(taskLines.Result, response.StatusCode);
                return ApiRequestManager.ReturnNothing<T>();
            }

            ResponseMessage<T> resultado =
                ResponseMessage<T>.SetSuccess(taskLines.Result);
            return ApiRequestManager.Deserialize<T>(resultado.Data.ToString());
        }).ConfigureAwait(false);

        /// <summary>
        /// HTTP PUT method packaged and customized to user convention models 'ResponseMessage' and asynced await <br>
        /// Use this function ONLY if the object you want to update contain its own Id <br>
        /// If it does NOT contain its own Id, use 'PutAsync'<br></br>
        /// </summary>
        /// <typeparam name="T">Response type of this HTTP PUT call</typeparam>
        /// <param name="path">Path to the web api method e.g.: "api/users" </param>
        /// <param name="objToSend">Object that contain their own Id</param>
        /// <returns>Returns response data from the call serialized into 'T' type</returns>
        public async System.Threading.Tasks.Task<T> PutAsync<T>(string path, T objToSend, Guid objId) => await System.Threading.Tasks.Task.Run(async () =>
        {
            // The id is added as the last path segment, e.g. "api/users" and an id give
            // "api/users/{id}". The object goes in the body as well.
            System.Net.Http.StringContent content = ApiRequestManager.BuildMessageContent(objToSend);
            System.Net.Http.HttpRequestMessage requestMessage = new System.Net.Http.HttpRequestMessage(
                    new System.Net.Http.HttpMethod("PUT"),
                    GetFullAddress(path + $"/{objId}"))
            { Content = content };

            TryAppendTokenToRequest(requestMessage);

            System.Net.Http.HttpResponseMessage response =
                 await this.SendAsync(requestMessage).ConfigureAwait(false);

            ValidateResponse(response);

            System.Threading.Tasks.Task<string> taskLines = response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                Error = ResponseMessage.SetError(taskLines.Result, response.StatusCode);
                return ApiRequestManager.ReturnNothing<T>();
            }

            ResponseMessage<T> resultado =
                ResponseMessage<T>.SetSuccess(taskLines.Result);
            return ApiRequestManager.Deserialize<T>(resultado.Data.ToString());
        }).ConfigureAwait(false);

        /// <summary>
        /// HTTP PUT method packaged and customized to user convention models 'ResponseMessage' and asynced await
        /// </summary>
        /// <typeparam name="T">Response type of this HTTP PUT call</typeparam>
        /// <param name="path">Path to the web api method e.g.: "api/users" </param>
        /// <param name="objToSend">Object that is being send to Web Api</param>
        /// <returns>Returns response data from the call serialized into 'T' type</returns>
        public async System.Threading.Tasks.Task<T> PutAsync<T>(string path, T objToSend) => await System.Threading.Tasks.Task.Run(async () =>
        {
            // This is the only PUT that calls the generic BuildMessageContent<T>.
            System.Net.Http.StringContent content = ApiRequestManager.BuildMessageContent<T>(objToSend);
            System.Net.Http.HttpRequestMessage requestMessage = new System.Net.Http.HttpRequestMessage(
                    new System.Net.Http.HttpMethod("PUT"),
                    GetFullAddress(path))
            { Content = content };

            TryAppendTokenToRequest(requestMessage);

            System.Net.Http.HttpResponseMessage response =
                 await this.SendAsync(requestMessage).ConfigureAwait(false);

            ValidateResponse(response);

            System.Threading.Tasks.Task<string> taskLines = response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                Error = ResponseMessage.SetError(taskLines.Result, response.StatusCode);
                return ApiRequestManager.ReturnNothing<T>();
            }

            ResponseMessage<T> resultado = ResponseMessage<T>.SetSuccess(taskLines.Result);

            // The default result is used when the reply has no Data, so an empty success body
            // returns ReturnNothing instead of throwing.
            T outObj = ApiRequestManager.ReturnNothing<T>();

            if (resultado != null && resultado.Data != null)
                outObj = ApiRequestManager.Deserialize<T>(resultado.Data.ToString());

            return outObj;
        }).ConfigureAwait(false);

        /// <summary>
        /// HTTP DELETE method packaged and customized to user convention models 'ResponseMessage' and asynced await
        /// </summary>
        /// <typeparam name="T">Response type of this HTTP DELETE call</typeparam>
        /// <param name="path">Path to the web api method e.g.: "api/users" </param>
        /// <param name="objIdToDelete">Object Id that is being DELETED to Web Api</param>
        /// <returns>Returns the default value of 'T'</returns>
        public async System.Threading.Tasks.Task<T> DeleteAsync<T>(string path, int objIdToDelete) => await System.Threading.Tasks.Task.Run(async () =>
        {
            // An int id is added as a path segment, e.g. "api/users/5". No body is sent.
            System.Net.Http.HttpRequestMessage requestMessage = new System.Net.Http.HttpRequestMessage(
                    new System.Net.Http.HttpMethod("DELETE"),
                    GetFullAddress(path + $"/{objIdToDelete}"));

            TryAppendTokenToRequest(requestMessage);

            System.Net.Http.HttpResponseMessage response =
                 await this.SendAsync(requestMessage).ConfigureAwait(false);

            ValidateResponse(response);

            System.Threading.Tasks.Task<string> taskLines = response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                Error = ResponseMessage.SetError(taskLines.Result, response.StatusCode);
                return ApiRequestManager.ReturnNothing<T>();
            }
            // A successful delete also returns ReturnNothing, so success and failure can only be
            // told apart by Error being null.
            return ApiRequestManager.ReturnNothing<T>();
        }).ConfigureAwait(false);

        /// <summary>
        /// HTTP DELETE method packaged and customized to user convention models 'ResponseMessage' and asynced await
        /// </summary>
        /// <typeparam name="T">Response type of this HTTP DELETE call</typeparam>
        /// <param name="path">Path to the web api method e.g.: "api/users" </param>
        /// <param name="objIdToDelete">Object Id that is being DELETED to Web Api</param>
        /// <returns>Returns the default value of 'T'</returns>
        public async System.Threading.Tasks.Task<T> DeleteAsync<T>(string path, Guid objIdToDelete) => await System.Threading.Tasks.Task.Run(async () =>
        {
            // A Guid id is added as a path segment, using its default string format.
            System.Net.Http.HttpRequestMessage requestMessage = new System.Net.Http.HttpRequestMessage(
                    new System.Net.Http.HttpMethod("DELETE"),
                    GetFullAddress(path + $"/{objIdToDelete}"));

            TryAppendTokenToRequest(requestMessage);

            System.Net.Http.HttpResponseMessage response =
                 await this.SendAsync(requestMessage).ConfigureAwait(false);

            ValidateResponse(response);
            System.Threading.Tasks.Task<string> taskLines = response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                Error = ResponseMessage.SetError(taskLines.Result, response.StatusCode);
                return ApiRequestManager.ReturnNothing<T>();
            }
            // The result is the same on success and on failure; check Error instead.
            return ApiRequestManager.ReturnNothing<T>();
        }).ConfigureAwait(false);

        /// <summary>
        /// HTTP DELETE method packaged and customized to user convention models 'ResponseMessage' and asynced await
        /// </summary>
        /// <typeparam name="T">Response type of this HTTP DELETE call</typeparam>
        /// <param name="path">Path to the web api method e.g.: "api/users" </param>
        /// <param name="objIdToDelete">Object that is being DELETED to Web Api</param>
        /// <returns>Returns the default value of 'T'</returns>
        public async System.Threading.Tasks.Task<T> DeleteAsync<T>(string path, T objIdToDelete) => await System.Threading.Tasks.Task.Run(async () =>
        {
            // Here the whole object travels in the DELETE body, and the address has no id segment
            // added.
            System.Net.Http.StringContent content = ApiRequestManager.BuildMessageContent(objIdToDelete);

            System.Net.Http.HttpRequestMessage requestMessage = new System.Net.Http.HttpRequestMessage(
                    new System.Net.Http.HttpMethod("DELETE"),
                    GetFullAddress(path))
            { Content = content };

            TryAppendTokenToRequest(requestMessage);

            System.Net.Http.HttpResponseMessage response =
                 await this.SendAsync(requestMessage).ConfigureAwait(false);

            ValidateResponse(response);

            System.Threading.Tasks.Task<string> taskLines = response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                Error = ResponseMessage.SetError(taskLines.Result, response.StatusCode);
                return ApiRequestManager.ReturnNothing<T>();
            }
            // The result is the same on success and on failure; check Error instead.
            return ApiRequestManager.ReturnNothing<T>();
        }).ConfigureAwait(false);
        #endregion

    }
}
