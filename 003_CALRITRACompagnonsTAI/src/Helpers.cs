using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace CALRITRA.Compagnons.TAI
{
    /// <summary>
    /// Provide extension methods for easier use or better code readability
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Default country name. Written in capital letters
        /// </summary>
        public const string DEFAULT_COUNTRY = "FRANCE";

        /// <summary>
        /// TLS 1.3 protocol value, not named by older framework versions.
        /// </summary>
        private const SecurityProtocolType Tls13 = (SecurityProtocolType)12288;

        /// <summary>
        /// Get a substring of at most "length" characters starting at "startIndex".
        /// </summary>
        /// <param name="input">string</param>
        /// <param name="startIndex">int</param>
        /// <param name="length">int</param>
        /// <returns>substring</returns>
        public static string SafeSubstring(this string input, int startIndex, int length)
        {
            // A null, empty or all-whitespace input gives "". For example, "   " gives "" even if
            // the range would hold spaces.
            if (string.IsNullOrWhiteSpace(input))
            {
                return "";
            }
            else if (startIndex == 0 && input.Length - startIndex <= length)
            {
                return input;
            }
            else if (input.Length > startIndex)
            {
                if (input.Length - startIndex > length)
                {
                    return input.Substring(startIndex, length);
                }
                else
                {
                    return input.Substring(startIndex);
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Add an element to a list of T on the condition is fulfilled
        /// </summary>
        /// <typeparam name="T">T element type</typeparam>
        /// <param name="this">T elements list</param>
        /// <param name="condition">condition</param>
        /// <param name="element">element to add</param>
        /// <returns>true if add successfully, false else</returns>
        public static bool AddIf<T>(this IList<T> @this, bool condition, T element)
        {
            if (!condition)
            {
                return false;
            }

            @this.Add(element);
            return true;
        }

        /// <summary>
        /// Add an element to a list of T on the condition is fulfilled
        /// </summary>
        /// <typeparam name="T">T element type</typeparam>
        /// <param name="this">T elements list</param>
        /// <param name="condition">condition</param>
        /// <param name="func">function producing the element to add</param>
        /// <returns>true if add successfully, false else</returns>
        public static bool AddIf<T>(this IList<T> @this, bool condition, Func<T> func)
        {
            if (!condition)
            {
                return false;
            }

            // func is invoked only when the condition holds, so the element is never built
            // otherwise.
            @this.Add(func.Invoke());
            return true;
        }

        /// <summary>
        /// Add an element to a list of T if the condition value is not null or white space
        /// </summary>
        /// <typeparam name="T">T element type</typeparam>
        /// <param name="this">T elements list</param>
        /// <param name="conditionValue">value to test</param>
        /// <param name="element">element to add</param>
        /// <returns>true if add successfully, false else</returns>
        public static bool AddIfNotNullOrWhiteSpace<T>(this IList<T> @this, string conditionValue, T element)
        {
            return @this.AddIf<T>(!string.IsNullOrWhiteSpace(conditionValue), element);
        }


        /// <summary>
        /// Add an element to a list of T if the condition value is not null or white space
        /// </summary>
        /// <typeparam name="T">T element type</typeparam>
        /// <param name="this">T elements list</param>
        /// <param name="conditionValue">value to test</param>
        /// <param name="func">function producing the element to add</param>
        /// <returns>true if add successfully, false else</returns>
        public static bool AddIfNotNullOrWhiteSpace<T>(this IList<T> @this, string conditionValue, Func<T> func)
        {
            return @this.AddIf<T>(!string.IsNullOrWhiteSpace(conditionValue), func);
        }

        /// <summary>
        /// Same thing than "string.IsNullOrWhiteSpace" but in the purpose of better readability.
        /// </summary>
        /// <param name="this">The string to test</param>
        /// <returns>True if the string is null, empty or white space, false otherwise</returns>
        public static bool IsNullOrWhiteSpace(this string @this)
        {
            return string.IsNullOrWhiteSpace(@this);
        }

        internal static string GetDynaPDF()
        {
            return "<DYNAPDF_LICENSE_KEY>";
        }
        /// <summary>
        /// Tries the widest protocol set first and drops the newest version each time the runtime
        /// rejects the set with NotSupportedException. Plain Tls is the last fallback, and if even
        /// that is rejected, the exception is not caught.
        /// </summary>
        public static void HandleAvailableTlsVersions()
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this affects every
                // later connection made through it.
                ServicePointManager.SecurityProtocol
                    = SecurityProtocolType.Tls
                    | SecurityProtocolType.Tls11
                    | SecurityProtocolType.Tls12
                    | Tls13;
            }
            catch (NotSupportedException)
            {
                try
                {
                    ServicePointManager.SecurityProtocol
                        = SecurityProtocolType.Tls
                        | SecurityProtocolType.Tls11
                        | SecurityProtocolType.Tls12;
                }
                catch (NotSupportedException)
                {
                    try
                    {
                        ServicePointManager.SecurityProtocol
                            = SecurityProtocolType.Tls
                            | SecurityProtocolType.Tls11;
                    }
                    catch (NotSupportedException)
                    {
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                    }
                }
            }
        }

        public static string GetFolderPath(string filePath, char separator = '/')
        {
            // GetDirectoryName returns null for a root such as "C:\"; that case becomes "".
            // Example: "a\b\c.txt" gives "a/b" with the default separator.
            string folderPath = string.IsNullOrEmpty(filePath) ? "" : Path.GetDirectoryName(filePath);

            // Both slash kinds are mapped to the separator, so the result uses a single separator
            // whatever the input mixed.
            return folderPath == null ? "" : folderPath.Replace('\\', separator).Replace('/', separator);
        }

        public static string GetFileName(string filePath)
        {
            // Example: "a/b/c.txt" gives "c.txt". A null or empty path gives "".
            return !string.IsNullOrEmpty(filePath) ? Path.GetFileName(filePath) : "";
        }

    }
}
