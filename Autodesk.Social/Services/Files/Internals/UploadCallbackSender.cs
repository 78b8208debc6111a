/*
 * Tells a client URL, when the saved file carries one, that an upload has finished. It posts a
 * JSON summary of the file and its result, then reads a success flag from the reply. MakeCallback
 * builds the data and catches every failure, _SendCallbackRequest serializes and posts it through
 * the injected request factory, and _ValidateResponse interprets the reply. Outcomes are only
 * logged, never returned or thrown.
 */
using System.IO;
using System.Net;
using System.Text;
using Autodesk.Social.Services.Files.ServiceContracts;
using Castle.Core.Logging;
using System.Web.Script.Serialization;
using Autodesk.Social.Web;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;



namespace Autodesk.Social.Services.Files.Internals
{
    internal class UploadCallbackSender : IUploadCallbackSender
    {
        private readonly IWebRequestFactory _requestFactory;
        public UploadCallbackSender(IWebRequestFactory requestFactory)
        {
            _requestFactory = requestFactory;
        }

        #region IUploadCallbackSender Members
        
        /// <summary>
        /// Defaults to NullLogger.Instance, so logging works without a logger being assigned; the
        /// value must stay non-null because every log call uses it without a check.
        /// </summary>
        public ILogger Logger { 
            get { return _logger; } 
            set { _logger = value; }
        }

        public void MakeCallback(SaveFileCallbackContext context, UploadFinishResult result)
        {
            // A null or empty CallbackUrl means no callback is wanted, and the method does
            // nothing.
            if(string.IsNullOrEmpty(context.CallbackUrl) == false)
            {
                var callbackData = new UploadServiceCallbackData()
                {
                    ApplicationId = context.FileBeingSaved.ApplicationId,
                    ScopingId = context.FileBeingSaved.ScopingId,
                    CreationTime = context.FileBeingSaved.CreationTime,
                    Result = result,
                    Size = context.FileBeingSaved.Size,
                    UploadId = context.FileBeingSaved.Id,
                    Attributes = context.FileBeingSaved.Attributes
                };
                // Serialization, network, HTTP and response-parsing errors all end up in this
                // catch and are logged as errors.
                try
                {
                    _SendCallbackRequest(context.CallbackUrl, callbackData);
                }
                catch (System.Exception e)
                {
                    // A callback that cannot be delivered leaves the upload's outcome as it is.
                    Logger.ErrorFormat("Callback failed for {0} with fileId {1}: {2}", context.CallbackUrl, callbackData.UploadId, e);
                }
            }
        }

        #endregion
        #region Private Methods

        private ILogger _logger = NullLogger.Instance;

        private void _SendCallbackRequest(string url, UploadServiceCallbackData callbackData)
        {
            byte[] contentToPost;
            using (MemoryStream stream = new MemoryStream())
            {
                // The payload is serialized into memory first, so its byte length is known for
                // ContentLength before the request stream is opened.
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(UploadServiceCallbackData));
                serializer.WriteObject(stream, callbackData);
                contentToPost = stream.ToArray();
            }

            WebRequest request = this._requestFactory.CreateRequest(url);
            request.ContentType = "application/json";
            request.Method = "POST";
            // Timeout is in milliseconds, so the request is given two seconds.
            request.Timeout = 2000;
            request.ContentLength = contentToPost.Length;
            using (Stream postStream = request.GetRequestStream())
            {
                postStream.Write(contentToPost, 0, contentToPost.Length);
            }

            // For HTTP requests, a non-success status code makes GetResponse throw WebException,
            // which MakeCallback catches.
            var response = request.GetResponse();

            this._ValidateResponse(callbackData, url, response);
        }

        private void _ValidateResponse(UploadServiceCallbackData callbackData, string url, WebResponse response)
        {
            // The client reports the outcome of the callback through a "success" value in the response
            using (var stream = response.GetResponseStream())
            {
                string content = new StreamReader(stream, Encoding.UTF8).ReadToEnd();

                // and try to find success flag in content
                var serializer = new JavaScriptSerializer();
                // A body that is not a JSON object makes Deserialize throw, which also lands in
                // MakeCallback's catch.
                var resultObject = serializer.Deserialize<Dictionary<string, object>>(content);
                
                object isSuccess;
                // Only a boolean "success" counts: {"success":false} logs an error and
                // {"success":true} logs nothing, while a missing key or the string "true" falls
                // through to the warning.
                if (resultObject != null && resultObject.TryGetValue("success", out isSuccess) && isSuccess is bool)
                {
                    if (((bool) isSuccess)==false)
                        Logger.ErrorFormat("Callback failed for {0} with fileId {1}", url, callbackData.UploadId);
                    return;
                }
                Logger.WarnFormat("Could not determine success of callback for {0} with fileId {1}", url, callbackData.UploadId);
            }
        }

        #endregion
    }
}
