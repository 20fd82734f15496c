/*
 * Shared driver helpers: a caller-name helper, a blocking end for task-based async results, and a
 * calibration step pipeline. CalibrationStep wraps a run delegate and a cancel delegate.
 * CalibrationRunner runs its steps in order with the same parameters. It turns an
 * OperationCanceledException from any step into a Canceled result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Calibration;

namespace Brimeto.Ssi.DriverCommon
{
    public static class Logger
    {
        /// <summary>
        /// With no argument, the compiler passes the calling member's name, so a bare call returns
        /// the caller's name.
        /// </summary>
        public static string GetMethodName([CallerMemberName] string methodName = "") => methodName;
    }

    public static class AsyncHelper
    {
        /// <summary>
        /// The result must be a Task, or the cast throws InvalidCastException. GetResult blocks
        /// until the task ends and rethrows its exception unwrapped, not as an AggregateException.
        /// </summary>
        public static void EndMethod(IAsyncResult asyncResult) => ((Task)asyncResult).GetAwaiter().GetResult();
    }

    public class SsiCalibrationBase
    {
        public CalibrationType ActiveCalibrationType { get; set; }
    }

    public enum CalibrationState { Completed, Canceled }

    public class CalibrationStep(Action<IEnumerable<ICalibrationParameter>> run, Action cancel) : ICalibrationStep
    {
        public void Run(IEnumerable<ICalibrationParameter> parameters) => run(parameters);

        public void Cancel() => cancel();
    }

    public class CalibrationRunner(params CalibrationStep[] steps)
    {
        public IEnumerable<ICalibrationStep> Steps => steps;

        /// <summary>
        /// Steps run in array order, and a cancellation stops the remaining ones. Any other
        /// exception propagates to the caller. An empty array gives Completed.
        /// </summary>
        public CalibrationState RunSteps(ICalibrationParameter[] parameters)
        {
            try
            {
                foreach (var step in steps)
                {
                    step.Run(parameters);
                }
            }
            catch (OperationCanceledException)
            {
                return CalibrationState.Canceled;
            }
            return CalibrationState.Completed;
        }
    }
}

namespace Brimeto.Ssi.DriverCommon.Interfaces.Calibration
{
    public class CalibrationParameterReportFilePath(string reportFilePath) : ICalibrationParameterReportFilePath
    {
        public string ReportFilePath { get; set; } = reportFilePath;
    }
}
