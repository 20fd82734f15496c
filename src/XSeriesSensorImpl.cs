/*
 * Wraps an Instrument with helpers for drivers: a connection check, a poll that blocks until a
 * device task ends, and an error helper that logs and rethrows.
 */
using System;
using System.Diagnostics;
using System.Threading;
using XSeries.Device;

namespace Brimeto.Ssi.Driver.CSharpDrivers.XSeries.Implementation
{
    internal class XSeriesSensorImpl(Instrument instrument)
    {
        public Instrument Instrument { get; } = instrument;

        public void CheckConnection()
        {
            if (!Instrument.IsConnected)
            {
                throw new InvalidOperationException("Sensor is not connected.");
            }
        }

        public void WaitForTask(int taskId)
        {
            // Polls every 50 ms with no timeout. It returns at once if the task isn't running.
            while (Instrument.IsTaskRunning(taskId))
            {
                Thread.Sleep(50);
            }
        }

        public void LogAndThrowException(string methodName, Exception ex, string message, params object[] args)
        {
            // The message is a composite format string, so literal braces in it must be doubled.
            var text = string.Format(message, args);
            Trace.TraceError("{0}: {1} {2}", methodName, text, ex);
            // Always throws, keeping the caught exception as InnerException.
            throw new InvalidOperationException(text, ex);
        }
    }
}
