namespace Autodesk.Dorvanex
{
    using System;

    /// <summary>
    /// Provides a collection of methods for checking pre-conditions in a method parameter.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Checks that a value is greater than a floor.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="floor">The floor value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown
        /// if <paramref name="value"/> is less than <paramref name="floor"/>.
        /// </exception>
        public static void LessThan(double value, double floor, string argumentName)
        {
            // Equal to the floor passes; only values strictly below it throw.
            if (value < floor)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, value, "Value may not be less than: " + floor);
            }
        }

        /// <summary>
        /// Checks that a value is less than a ceiling.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="ceiling">The ceiling value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown
        /// if <paramref name="value"/> is greater than <paramref name="ceiling"/>.
        /// </exception>
        public static void GreaterThan(double value, double ceiling, string argumentName)
        {
            // Equal to the ceiling passes; only values strictly above it throw.
            if (value > ceiling)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, value, "Value may not be greater than: " + ceiling);
            }
        }

        /// <summary>
        /// Checks that a Boolean is false.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentException">Thrown
        /// if <paramref name="value"/> is false.</exception>
        public static void IsFalse(bool value, string argumentName)
        {
            if (!value)
            {
                throw new ArgumentException(
                    "Value may not be false.", argumentName);
            }
        }

        /// <summary>
        /// Checks that an object that is not null.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="value"/> is null</exception>
        public static void IsNull(object value, string argumentName)
        {
            // argumentName becomes ParamName on the thrown exception, so the free-text names used
            // by callers appear there.
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Checks that a string is not null or empty or white space.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentException">Thrown
        /// if <paramref name="value"/> is null or empty.</exception>
        public static void IsNullOrWhiteSpace(string value, string argumentName)
        {
            // Null is reported as ArgumentNullException; the whitespace check below only sees
            // non-null strings.
            IsNull(value, argumentName);
            // For example, "", " " and "\t" all throw ArgumentException.
            if (String.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(
                    "Value may not be null or whitespace.", argumentName);
            }
        }

        /// <summary>
        /// Checks that a Boolean is true.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentException">Thrown
        /// if <paramref name="value"/> is true.</exception>
        public static void IsTrue(bool value, string argumentName)
        {
            if (value)
            {
                throw new ArgumentException(
                    "Value may not be true.", argumentName);
            }
        }

        /// <summary>
        /// Checks that an integer value is not equal to zero.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="value"/> is zero.
        /// </exception>
        public static void IsZero(int value, string argumentName)
        {
            // Only exactly zero throws; negative values pass.
            if (value == 0)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, "Value may not be zero.");
            }
        }

        /// <summary>
        /// Checks that an integer value is not zero.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="value"/> is zero.
        /// </exception>
        public static void IsZero(long value, string argumentName)
        {
            if (value == 0L)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, "Value may not be zero.");
            }
        }

        /// <summary>
        /// Checks that an integer is positive.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="value"/> is greater than zero.
        /// </exception>
        public static void PositiveValue(int value, string argumentName)
        {
            if (value > 0)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, value, "Value may not be positive.");
            }
        }

        /// <summary>
        /// Checks that an integer is positive.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="value"/> is greater than zero.
        /// </exception>
        public static void PositiveValue(long value, string argumentName)
        {
            if (value > 0L)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, value, "Value may not be positive.");
            }
        }

        /// <summary>
        /// Checks that an integer is negative.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="value"/> is less than zero.
        /// </exception>
        public static void NegativeValue(int value, string argumentName)
        {
            // Zero passes; -1 throws.
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, value, "Value may not be negative.");
            }
        }

        /// <summary>
        /// Checks that an integer is negative.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="value"/> is less than zero.
        /// </exception>
        public static void NegativeValue(long value, string argumentName)
        {
            // This is the check SetDuration uses; zero and positive durations pass.
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, value, "Value may not be negative.");
            }
        }

        /// <summary>
        /// Checks that an integer is non-negative.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="value"/> is not negative.
        /// </exception>
        public static void NonNegativeValue(int value, string argumentName)
        {
            if (value >= 0)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, value, "Value may not be non-negative.");
            }
        }

        /// <summary>
        /// Checks that an integer is non-negative.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="value"/> is not negative.
        /// </exception>
        public static void NonNegativeValue(long value, string argumentName)
        {
            if (value >= 0)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, value, "Value may not be non-negative.");
            }
        }

        /// <summary>
        /// Checks that an integer is non-positive.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="value"/> is not positive.
        /// </exception>
        public static void NonPositiveValue(int value, string argumentName)
        {
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, value, "Value may not be non-positive.");
            }
        }

        /// <summary>
        /// Checks that an integer is non-positive.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="value"/> is not positive.
        /// </exception>
        public static void NonPositiveValue(long value, string argumentName)
        {
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    argumentName, value, "Value may not be non-positive.");
            }
        }

        /// <summary>
        /// Checks that an enum has a defined value.
        /// </summary>
        /// <param name="enumType">Type of the enumeration.</param>
        /// <param name="value">Value of the enumeration.</param>
        /// <param name="argumentName">Value name.</param>
        /// <exception cref="ArgumentException">
        /// Thrown if <paramref name="value"/> is not defined for the
        /// given <paramref name="enumType"/>.
        /// </exception>
        public static void UndefinedEnum(Type enumType, object value, string argumentName)
        {
            // For a flags enum, a combination of flags that is not itself a declared member counts
            // as undefined and throws. A value of the wrong underlying type makes Enum.IsDefined
            // throw instead.
            if (!Enum.IsDefined(enumType, value))
            {
                throw new ArgumentException(
                    String.Format("Undefined enum value {0} for {1}",
                        value, enumType),
                    argumentName);
            }
        }
    }
}
