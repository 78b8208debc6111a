/*
 * Names the keys of the telemetry dictionary that RevitStorageClientEventBuilder builds for each
 * HTTP call, one string for each recorded field: timing, method, URL, headers and status code.
 */
namespace Autodesk.RevitServer.Storage.Logging
{
    public static class HttpLoggingFields
    {
        public static readonly string StartTime = "start_time";
        public static readonly string Duration = "duration";
        public static readonly string Method = "http_method";
        public static readonly string RequestHeaders = "http_request_headers";
        public static readonly string ResponseCode = "http_response_code";
        public static readonly string ResponseHeaders = "http_response_headers";
        public static readonly string Url = "http_url";
    }
}
