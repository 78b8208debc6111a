/*
 * Turns an HTTP request and an optional response into a telemetry dictionary keyed by the
 * HttpLoggingFields names. Headers are flattened to a name and joined values. They are filtered to
 * names starting with x-ads, stripped of listed sensitive names, and rendered as one brace-wrapped
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Autodesk.RevitServer.Storage.Logging;

namespace Autodesk.RevitServer.Storage.Logging
{
    public class RevitStorageClientEventBuilder : IRevitStorageClientEventBuilder
    {
        public Dictionary<string, object> BuildEvent(HttpRequestMessage request, HttpResponseMessage response,
            long durationInMilliseconds)
        {
            // StartTime is the UTC moment this event is built.
            Dictionary<string, object> telemetryEvent = new Dictionary<string, object>
            {
                [HttpLoggingFields.StartTime] = DateTime.UtcNow
            };

            // A null request still produces an event: method and URL are stored as null, and
            // request headers as an empty string.
            telemetryEvent.Add(HttpLoggingFields.Method, request?.Method?.Method);
            telemetryEvent.Add(HttpLoggingFields.Url, request?.RequestUri);
            telemetryEvent.Add(HttpLoggingFields.RequestHeaders, ToHeadersString(HeadersToMap(request?.Headers),
                _headerPrefix));

            // A duration of zero or less is left out of the event.
            if (durationInMilliseconds > 0)
            {
                telemetryEvent.Add(HttpLoggingFields.Duration, durationInMilliseconds);
            }

            if (response != null)
            {
                telemetryEvent.Add(HttpLoggingFields.ResponseCode, response?.StatusCode);

                // Response headers are added only when at least one survives filtering, unlike
                // request headers, which are stored even when empty.
                var headers = ToHeadersString(HeadersToMap(response.Headers), _headerPrefix);
                if (!string.IsNullOrWhiteSpace(headers))
                {
                    telemetryEvent.Add(HttpLoggingFields.ResponseHeaders, headers);
                }
            }

            return telemetryEvent;
        }


        private static IDictionary<string, string> HeadersToMap(HttpHeaders headers)
        {
            if (null == headers)
            {
                return null;
            }
            // A multi-valued header becomes one string joined with ';'; for example, x-ads-a with
            // values 1 and 2 gives 1;2.
            return headers.ToDictionary(
                h => h.Key,
                h => string.Join(";", h.Value)
            );
        }

        private static string ToHeadersString(IDictionary<string, string> headers, string headerPrefix)
        {
            return BuildHeaderString(headers?
                .Select(header =>
                {
                    // Only names starting with x-ads pass, using the case-sensitive, culture-aware
                    // StartsWith; for example, x-ads-request-id is kept and Content-Type is
                    // dropped.
                    if (null != headerPrefix && !header.Key.StartsWith(headerPrefix))
                    {
                        return null;
                    }
                    var redactedValue = RedactedHeaderValue(header.Key, header.Value);
                    return redactedValue == null ? null : header.Key + "=" + redactedValue;
                })
                .Where(s => s != null));
        }

        private static string BuildHeaderString(IEnumerable<string> list)
        {
            if (list == null || !list.Any())
                return string.Empty;
            // For example, x-ads-a=1;2 and x-ads-b=3 render as {x-ads-a=1;2,x-ads-b=3}. When no
            // header survives, the result is an empty string.
            return "{" + string.Join(",", list) + "}";
        }

        private static string RedactedHeaderValue(string name, string value)
        {
            // The listed sensitive header names are matched ignoring case. They return null, so
            // ToHeadersString removes them entirely rather than masking their values.
            if (name.Equals("x-ads-gateway-secret", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("x-ads-developer-email", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("x-forwarded-for", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("Authorization", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return value;
        }

        private static readonly string _headerPrefix = "x-ads";
    }
}
