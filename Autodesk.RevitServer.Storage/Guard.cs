using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Guard is a set of static methods for standard C# validations.
    /// </summary>
    internal static class Guard
    {
        /// <summary>
        /// Checks for valid <see cref="IGetDataRequest"/>.
        /// </summary>
        /// <param name="request"></param>
        public static void InvalidRequest(IGetDataRequest request)
        {
            // The request itself is checked first so the Uri access below cannot throw
            // NullReferenceException.
            IsNull(request, "IGetDataRequest");
            IsNull(request.Uri, "IGetDataRequest.Uri");
        }

        /// <summary>
        /// Checks for valid <see cref="IGetModelDataRequest"/>.
        /// </summary>
        /// <param name="request"></param>
        public static void InvalidRequest(IGetModelDataRequest request)
        {
            IsNull(request, "IGetModelDataRequest");
            // Guid.Empty counts as missing because a Guid property defaults to it when never set.
            IsEmptyGuid(request.ProjectId, "IGetModelDataRequest.ProjectId");
            IsEmptyGuid(request.ModelId, "IGetModelDataRequest.ModelId");
            IsNullOrWhiteSpace(request.Key, "IGetModelDataRequest.Key");
        }

        /// <summary>
        /// Checks for valid <see cref="IGetPublishModelDataRequest"/>.
        /// </summary>
        /// <param name="request"></param>
        public static void InvalidRequest(IGetPublishModelDataRequest request)
        {
            IsNull(request, "IGetPublishModelDataRequest");
            IsEmptyGuid(request.ModelId, "IGetPublishModelDataRequest.ModelId");
            IsNullOrWhiteSpace(request.Key, "IGetPublishModelDataRequest.Key");
        }

        /// <summary>
        /// Checks for valid <see cref="IGetMultipleModelDataToFilesRequest"/>.
        /// </summary>
        /// <param name="request"></param>
        public static void InvalidRequest(IGetMultipleModelDataToFilesRequest request)
        {
            // Null is checked before the count, since IsEmptyCollection reads Count without a null
            // check.
            IsNull(request, "IGetMultipleModelDataToFilesRequest");
            IsEmptyGuid(request.ProjectId, "IGetMultipleModelDataToFilesRequest.ProjectId");
            IsEmptyGuid(request.ModelId, "IGetMultipleModelDataToFilesRequest.ModelId");
            IsNull(request.KeyPathMapping, "IGetMultipleModelDataToFilesRequest.KeyPathMapping");
            IsEmptyCollection(request.KeyPathMapping,
                "IGetMultipleModelDataToFilesRequest.KeyPathMapping");
        }

        /// <summary>
        /// Checks for valid <see cref="IGetMessageResultRequest"/>.
        /// </summary>
        /// <param name="request"></param>
        public static void InvalidRequest(IGetMessageResultRequest request)
        {
            IsNull(request, "IGetMessageResultRequest");
            // RequestId is a string, so it must parse as a Guid rather than merely be non-empty;
            // Guid.Empty text still passes.
            IsInvalidGuid(request.RequestId, "IGetMessageResultRequest.RequestId");
        }

        /// <summary>
        /// Checks for valid <see cref="IPutDataRequest"/>.
        /// </summary>
        /// <param name="request"></param>
        public static void InvalidRequest(IPutDataRequest request)
        {
            IsNull(request, "IPutDataRequest");
            IsNullOrWhiteSpace(request.Key, "IPutDataRequest.Key");
            IsNullOrWhiteSpace(request.ContentType, "IPutDataRequest.ContentType");
        }

        /// <summary>
        /// Checks for valid <see cref="IPutModelDataRequest"/>.
        /// </summary>
        /// <param name="request"></param>
        public static void InvalidRequest(IPutModelDataRequest request)
        {
            IsNull(request, "IPutModelDataRequest");
            IsNullOrWhiteSpace(request.Key, "IPutModelDataRequest.Key");
            IsNullOrWhiteSpace(request.ContentType, "IPutModelDataRequest.ContentType");
            IsEmptyGuid(request.ProjectId, "IPutModelDataRequest.ProjectId");
            IsEmptyGuid(request.ModelId, "IPutModelDataRequest.ModelId");
        }

        /// <summary>
        /// Checks for valid <see cref="IPutPublishModelDataRequest"/>.
        /// </summary>
        /// <param name="request"></param>
        public static void InvalidRequest(IPutPublishModelDataRequest request)
        {
            // These argument names name IPutModelDataRequest, so errors from this overload read
            // like the put model data checks.
            IsNull(request, "IPutModelDataRequest");
            IsNullOrWhiteSpace(request.Key, "IPutModelDataRequest.Key");
            IsNullOrWhiteSpace(request.ContentType, "IPutModelDataRequest.ContentType");
            IsEmptyGuid(request.ModelId, "IPutModelDataRequest.ModelId");
        }

        /// <summary>
        /// Checks for valid <see cref="IPutMessageResultRequest"/>.
        /// </summary>
        /// <param name="request"></param>
        public static void InvalidRequest(IPutMessageResultRequest request)
        {
            IsNull(request, "IPutMessageResultRequest");
            IsInvalidGuid(request.RequestId, "IPutMessageResultRequest.RequestId");
        }

        /// <summary>
        /// Checks for valid <see cref="IDeleteDataRequest"/>.
        /// </summary>
        /// <param name="request"></param>
        public static void InvalidRequest(IDeleteDataRequest request)
        {
            IsNull(request, "IDeleteDataRequest");
            IsNull(request.Uri, "IDeleteDataRequest.Uri");
        }

        /// <summary>
        /// Checks for valid <see cref="IDeleteModelDataRequest"/>.
        /// </summary>
        /// <param name="request"></param>
        public static void InvalidRequest(IDeleteModelDataRequest request)
        {
            IsNull(request, "IDeleteModelDataRequest");
            IsNullOrWhiteSpace(request.Key, "IDeleteModelDataRequest.Key");
            IsEmptyGuid(request.ProjectId, "IDeleteModelDataRequest.ProjectId");
            IsEmptyGuid(request.ModelId, "IDeleteModelDataRequest.ModelId");
        }

        /// <summary>
        /// Checks if value is a valid guid.
        /// </summary>
        /// <param name="value">Parameter input.</param>
        /// <param name="argumentName">The invalid request name.</param>
        public static void IsInvalidGuid(string value, string argumentName)
        {
            try
            {
                // Any parse failure, including a null value, is turned into ArgumentException with
                // the argument name as message.
                Guid.Parse(value);
            }
            catch (Exception)
            {
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        /// Checks if value of guid is empty.
        /// </summary>
        /// <param name="value">Parameter input.</param>
        /// <param name="argumentName">The invalid request name.</param>
        public static void IsEmptyGuid(Guid value, string argumentName)
        {
            // Throws ArgumentException whose message, not ParamName, is the argument name.
            if (value == Guid.Empty)
            {
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        /// Checks if value of collection is empty.
        /// </summary>
        /// <param name="collection">Parameter input.</param>
        /// <param name="argumentName">The invalid request name.</param>
        public static void IsEmptyCollection<T>(ICollection<T> collection, string argumentName)
        {
            // Throws NullReferenceException on a null collection; callers check null first.
            if (collection.Count == 0)
            {
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that it is not null.
        /// </summary>
        /// <param name="value">The argument value.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void IsNull(object value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that is not null or whitespace.
        /// </summary>
        /// <param name="value">The argument value.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void IsNullOrWhiteSpace(string value, string argumentName)
        {
            // Null gives ArgumentNullException while empty or whitespace gives ArgumentException,
            // so callers can tell the two apart.
            IsNull(value, argumentName);
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="actual"/>
        /// is type of <paramref name="expected"/>.
        /// </summary>
        /// <param name="expected">The expected type.</param>
        /// <param name="actual">The actual type.</param>
        public static void IsType(Type expected, Type actual)
        {
            IsNull(expected, "expected");
            IsNull(actual, "actual");

            // Passes when actual equals expected, derives from it or implements it; e.g. expected
            // IRequest, actual GetDataRequest passes.
            if (!expected.IsAssignableFrom(actual))
            {
                string message = string.Format("{0} is not a valid {1}", actual.FullName, expected.FullName);
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="scheme"/>
        /// exists in <paramref name="supportedSchemes"/>
        /// </summary>
        /// <param name="scheme">The scheme to test.</param>
        /// <param name="supportedSchemes">The supported list of schemes.</param>
        public static void IsSupportedScheme(string scheme, string[] supportedSchemes)
        {
            // Comparison is ordinal and case-sensitive, so "HTTP" fails against "http"; a null
            // array throws ArgumentNullException from Contains.
            if (!supportedSchemes.Contains(scheme))
            {
                string message = string.Format("Scheme: {0} not supported.", scheme);
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// does not match <paramref name="pattern"/>.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <param name="pattern">The regular expression are described here: <see cref="http://msdn.microsoft.com/en-us/library/hs600312.aspx"/>.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void DoesNotMatchPattern(string value, string pattern, string argumentName)
        {
            IsNull(value, argumentName);
            IsNull(pattern, "pattern");

            // Throws when the pattern matches anywhere in the value, since it is not anchored
            // unless the pattern adds ^ and $.
            if (Regex.IsMatch(value, pattern))
            {
                throw new ArgumentException("The string " + value.ToString() + " matches the pattern " + pattern, argumentName);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// matches <paramref name="pattern"/>.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <param name="pattern">The regular expression are described here: <see cref="http://msdn.microsoft.com/en-us/library/hs600312.aspx"/></param>
        /// <param name="argumentName">The argument name.</param>
        public static void MatchesPattern(string value, string pattern, string argumentName)
        {
            IsNull(value, argumentName);
            IsNull(pattern, "pattern");

            // A partial match is enough to pass unless the pattern is anchored.
            if (!Regex.IsMatch(value, pattern))
            {
                throw new ArgumentException("The string " + value.ToString() + " does not match the pattern " + pattern, argumentName);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is not an empty Guid.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void IsEmpty(Guid value, string argumentName)
        {
            if (value.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value may not be empty", argumentName);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// has one or more items.
        /// </summary>
        /// <param name="value">The collection of items.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void IsEmpty(ICollection value, string argumentName)
        {
            IsNull(value, argumentName);
            // IsNull already threw on null, so only the count check can still fire here.
            if (value == null || value.Count == 0)
            {
                throw new ArgumentException("Value may not be empty", argumentName);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// has null elements.
        /// </summary>
        /// <param name="value">The collection of items.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void AnyNullElements(ICollection value, string argumentName)
        {
            // Null and empty collections are rejected before the scan, each with its own message.
            IsEmpty(value, argumentName);
            if (value.Cast<object>().Any(item => item == null))
            {
                throw new ArgumentException("Value cannot contain any null elements", argumentName);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is less than <paramref name="floor"/>.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="floor">The minimum value.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void LessThan(double value, double floor, string argumentName)
        {
            // Throws when value is below floor, so the name reads as the failing condition; equal
            // values pass.
            if (value < floor)
            {
                throw new ArgumentOutOfRangeException(argumentName, value,
                    "Value may not be less than: " + floor.ToString());
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is greater than <paramref name="ceiling"/>.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="ceiling">The maximum value.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void GreaterThan(double value, double ceiling, string argumentName)
        {
            // Throws only when strictly above the ceiling; e.g. ceiling 15000 allows 15000.
            if (value > ceiling)
            {
                throw new ArgumentOutOfRangeException(argumentName, value,
                    "Value may not be greater than: " + ceiling.ToString());
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is false.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void IsFalse(bool value, string argumentName)
        {
            // Throws when value is false, so the name describes the rejected case.
            if (!value)
            {
                throw new ArgumentException("Value may not be false.", argumentName);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is true.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void IsTrue(bool value, string argumentName)
        {
            // Throws when value is true.
            if (value)
            {
                throw new ArgumentException("Value may not be true.", argumentName);
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is zero.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void IsZero(int value, string argumentName)
        {
            // Throws on zero; any other value, negative included, passes.
            if (value == 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, "Value may not be zero.");
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is zero.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void IsZero(long value, string argumentName)
        {
            if (value == 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, "Value may not be zero.");
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is positive.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void PositiveValue(int value, string argumentName)
        {
            // Throws on values above zero, so only zero and negatives pass.
            if (value > 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be positive.");
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is positive.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void PositiveValue(long value, string argumentName)
        {
            if (value > 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be positive.");
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is negative.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void NegativeValue(int value, string argumentName)
        {
            // Throws below zero; zero passes, which is why the retry settings allow a count or
            // interval of 0.
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be negative.");
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is negative.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void NegativeValue(long value, string argumentName)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be negative.");
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is non-negative.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void NonNegativeValue(int value, string argumentName)
        {
            // Throws on zero or above, so only strictly negative values pass.
            if (value >= 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be non-negative.");
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is non-negative.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void NonNegativeValue(long value, string argumentName)
        {
            if (value >= 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be non-negative.");
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is non-positive.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void NonPositiveValue(int value, string argumentName)
        {
            // Throws on zero or below, so only strictly positive values pass.
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be non-positive.");
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that <paramref name="value"/>
        /// is non-positive.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The argument name.</param>
        public static void NonPositiveValue(long value, string argumentName)
        {
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be non-positive.");
            }
        }

        /// <summary>
        /// Checks that an argument is valid by asserting that is defined in the given enumeration.
        /// </summary>
        /// <param name="enumType">Type of the enum.</param>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Name of the argument.</param>
        public static void UndefinedEnum(Type enumType, object value, string argumentName)
        {
            // Enum.IsDefined throws if value is not of the enum's type or underlying type, and a
            // combined flag value counts as undefined.
            if (!Enum.IsDefined(enumType, value))
            {
                throw new ArgumentException(string.Format("Undefined enum value {0} for {1}", value, enumType),
                    argumentName);
            }
        }
    }
}
