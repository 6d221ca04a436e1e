/*
 * Defines the leveled logging calls, including an exception overload, that the tag reader reports
 * through.
 */
using System;

namespace Brivedor.Sifaka
{
    public interface ILogger
    {
        void LogDebug(string message);
        void LogInfo(string message);
        void LogWarning(string message);
        void LogError(string message);
        void LogException(string message, Exception exception = null);
    }
}
