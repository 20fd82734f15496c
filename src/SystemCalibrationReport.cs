/*
 * Runs an instrument diagnostics task as a calibration and writes the diagnostics text to a file.
 * RunCalibrationBlocking marks this report as the active calibration and hands the parameters to a
 * CalibrationRunner whose single step is DoCalibration. It restores the active type afterwards.
 * DoCalibration records the task id so CancelAction can cancel that same task. The shared
 * _canceled flag lets a cancel during the wait surface as OperationCanceledException after the
 * task returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Ssi.DriverCommon;
using Brimeto.Ssi.DriverCommon.Interfaces.Calibration;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Calibration;
using SystemCalibrationReportType = Brimeto.Ssi.Interfaces.TotalStation.Calibration.SystemCalibrationReport;

namespace Brimeto.Ssi.Driver.CSharpDrivers.XSeries.Implementation
{
    internal class SystemCalibrationReport : SystemCalibrationReportType
    {
        private readonly XSeriesSensorImpl _sensor;
        private readonly SsiCalibrationBase _calibrationBase;
        private readonly CalibrationRunner _runner;
        /// <summary>
        /// Set in DoCalibration before waiting, so a cancel issued during the wait targets the
        /// running diagnostics task.
        /// </summary>
        private int _currentTaskId;
        /// <summary>
        /// Cleared at the start of each DoCalibration run and set by CancelAction; it is read only
        /// after the diagnostics and error checks.
        /// </summary>
        private bool _canceled;

        public SystemCalibrationReport(XSeriesSensorImpl sensor, SsiCalibrationBase calibrationBase)
        {
            _sensor = sensor;
            _calibrationBase = calibrationBase;
            _runner = new CalibrationRunner(new CalibrationStep(DoCalibration, CancelAction));
        }

        private void CancelAction()
        {
            _canceled = true;
            _sensor.Instrument.CancelTiltCalibration(_currentTaskId);
        }

        private void DoCalibration(IEnumerable<ICalibrationParameter> calibrationParameters)
        {
            var reportFilePath = "";

            // Only the first report file path parameter is used; any later ones are ignored.
            var reportPath =
                calibrationParameters.OfType<ICalibrationParameterReportFilePath>().FirstOrDefault();

            if (reportPath != null)
            {
                reportFilePath = reportPath.ReportFilePath;
            }

            _canceled = false;
            try
            {
                var taskStatus = _sensor.Instrument.RunDiagnostics();
                _currentTaskId = taskStatus.Id;
                // Waits on the started task before its diagnostics are read and written to the
                // report file.
                _sensor.WaitForTask(taskStatus.Id);
                File.WriteAllText(reportFilePath, _sensor.Instrument.GetDiagnostics());
            }
            catch (Exception ex)
            {
                _sensor.LogAndThrowException(Logger.GetMethodName(), ex, "Failed to run system calibration report.");
            }

            // The instrument's last error is checked after the diagnostics run, even when no
            // exception was thrown above.
            var error = _sensor.Instrument.RequestLastErrorExceptionAndDelete();
            if (error != null)
            {
                _sensor.LogAndThrowException(Logger.GetMethodName(), error, "Failed to run system calibration report.");
            }

            // Checked after the instrument error, so a cancel is reported only when that check
            // raised nothing.
            if (_canceled)
            {
                throw new OperationCanceledException("Calibration has be canceled");
            }
        }

        public override IEnumerable<CalibrationParameterType> ListSupportedParameterTypes()
        {
            yield return CalibrationParameterType.ReportFilePath;
        }

        public override IEnumerable<CalibrationRequirementType> ListSupportedCalibrationRequirementTypes()
        {
            yield break;
        }

        public override ICalibrationRequirement GetCalibrationRequirement(CalibrationRequirementType type)
        {
            throw new NotSupportedException("Calibration Requirement type is not supported");
        }

        /// <summary>
        /// The parameters are not consulted, so this overload ends in the same
        /// NotSupportedException for every type.
        /// </summary>
        public override ICalibrationRequirement GetCalibrationRequirement(CalibrationRequirementType type, IEnumerable<ICalibrationParameter> parameters)
        {
            return GetCalibrationRequirement(type);
        }

        public override ICalibrationParameter CreateParameter(CalibrationParameterType type)
        {
            if (type == CalibrationParameterType.ReportFilePath)
            {
                return new CalibrationParameterReportFilePath("C:\\\\temp\\\\SSILogs\\\\Report.json");
            }
            throw new NotSupportedException("Calibration parameter type is not supported");
        }

        public override void RunCalibrationBlocking(IEnumerable<ICalibrationParameter> parameters)
        {
            _sensor.CheckConnection();
            // Marks this report as the running calibration; the finally block resets it to None
            // even when a step throws or the run is canceled.
            _calibrationBase.ActiveCalibrationType = Type;
            try
            {
                // A Canceled result from the runner becomes an OperationCanceledException for the
                // blocking caller.
                if (_runner.RunSteps(parameters.ToArray()) == CalibrationState.Canceled)
                    throw new OperationCanceledException("Operation has been canceled.");
            }
            finally
            {
                _calibrationBase.ActiveCalibrationType = CalibrationType.None;
            }
        }

        public override void EndRunCalibration(IAsyncResult asyncResult)
        {
            AsyncHelper.EndMethod(asyncResult);
        }

        /// <summary>
        /// Exposes the runner's steps, which come from the single CalibrationStep built in the
        /// constructor.
        /// </summary>
        public override IEnumerable<ICalibrationStep> Steps => _runner.Steps;
    }
}
