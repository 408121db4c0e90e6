/*
 * Logging contract for plain messages and warnings, and for exceptions given either as text or as
 * exception objects.
 */
using System;

namespace FennoNor.Utility.Converters.Units.Interfaces
{
    public interface ILogger
    {
        void WriteMessage(string message);
        void WriteException(string message);
        void WriteException(Exception exception);
        void WriteWarning(string message);
    }
}
