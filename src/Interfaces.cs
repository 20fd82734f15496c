/*
 * Contracts for calibration drivers: type enums, marker interfaces for parameters and
 * requirements, a cancellable step, and an abstract system calibration report. Subclasses supply
 * parameter creation, requirement lookup, the blocking run and the End half of the async pair. The
 * Begin half starts the blocking run on a task and returns that task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimeto.Ssi.Interfaces.Calibration;

namespace Brimeto.Ssi.Interfaces
{
    public enum CalibrationType { None, SystemCalibrationReport }
}

namespace Brimeto.Ssi.Interfaces.Calibration
{
    public enum CalibrationParameterType { ReportFilePath }

    /// <summary>
    /// This enum declares no members, so only its default value 0 exists.
    /// </summary>
    public enum CalibrationRequirementType { }

    public interface ICalibrationParameter { }

    public interface ICalibrationParameterReportFilePath : ICalibrationParameter
    {
        string ReportFilePath { get; set; }
    }

    public interface ICalibrationRequirement { }

    public interface ICalibrationStep
    {
        void Cancel();
    }
}

namespace Brimeto.Ssi.Interfaces.TotalStation.Calibration
{
    public abstract class SystemCalibrationReport
    {
        /// <summary>
        /// Fixed for every subclass, whatever it reports elsewhere.
        /// </summary>
        public CalibrationType Type => CalibrationType.SystemCalibrationReport;

        public abstract IEnumerable<CalibrationParameterType> ListSupportedParameterTypes();

        public abstract IEnumerable<CalibrationRequirementType> ListSupportedCalibrationRequirementTypes();

        public abstract ICalibrationRequirement GetCalibrationRequirement(CalibrationRequirementType type);

        public abstract ICalibrationRequirement GetCalibrationRequirement(CalibrationRequirementType type, IEnumerable<ICalibrationParameter> parameters);

        public abstract ICalibrationParameter CreateParameter(CalibrationParameterType type);

        public abstract void RunCalibrationBlocking(IEnumerable<ICalibrationParameter> parameters);

        public IAsyncResult BeginRunCalibration(IEnumerable<ICalibrationParameter> parameters, AsyncCallback callback, object state)
        {
            // The state goes into the task's AsyncState, so callers get it back through
            // IAsyncResult.AsyncState. The lambda itself ignores it.
            var task = Task.Factory.StartNew(_ => RunCalibrationBlocking(parameters), state);
            if (callback != null)
            {
                // The callback receives the returned task itself. It runs once the task ends,
                // whether the run succeeded, threw or was canceled.
                task.ContinueWith(t => callback(t));
            }
            return task;
        }

        /// <summary>
        /// Callers pass in the Task that BeginRunCalibration returned.
        /// </summary>
        public abstract void EndRunCalibration(IAsyncResult asyncResult);

        public abstract IEnumerable<ICalibrationStep> Steps { get; }
    }
}
