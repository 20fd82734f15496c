/*
 * xUnit tests that drive SystemCalibrationReport against the XSeries.Device Instrument. xUnit
 * builds a new class instance for each test, so each test gets a fresh instrument, calibration
 * base and temp-file report path. The tests check that a run writes the instrument's diagnostics
 * to the report file. They check that canceling the one step during an async run makes
 * EndRunCalibration throw OperationCanceledException. They check that failures surface as
 * InvalidOperationException and leave the active calibration type at None.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.Ssi.DriverCommon;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Calibration;
using XSeries.Device;
using Xunit;

namespace Brimeto.Ssi.Driver.CSharpDrivers.XSeries.Implementation
{
    public class SystemCalibrationReportTests
    {
        private readonly Instrument _instrument = new Instrument();
        private readonly SsiCalibrationBase _calibrationBase = new SsiCalibrationBase();
        private readonly SystemCalibrationReport _report;
        private readonly ICalibrationParameterReportFilePath _parameter;

        public SystemCalibrationReportTests()
        {
            _report = new SystemCalibrationReport(new XSeriesSensorImpl(_instrument), _calibrationBase);
            _parameter = (ICalibrationParameterReportFilePath)_report.CreateParameter(CalibrationParameterType.ReportFilePath);
            // GetTempFileName creates an empty file, and the report is written to that path.
            _parameter.ReportFilePath = Path.GetTempFileName();
        }

        [Fact]
        public void RunWritesTheReport()
        {
            _report.RunCalibrationBlocking(new[] { _parameter });
            // A fresh instrument numbers its first diagnostics task 1, and that task was not
            // canceled.
            Assert.Equal("{\"task\":1,\"canceled\":false}", File.ReadAllText(_parameter.ReportFilePath));
        }

        [Fact]
        public void CancelEndsTheRun()
        {
            var result = _report.BeginRunCalibration(new[] { _parameter }, null, null);
            // Waits up to 3000 ms for task 1 to start on the background task, so the cancel below
            // hits a running task.
            Assert.True(SpinWait.SpinUntil(() => _instrument.IsTaskRunning(1), 3000));
            // Single also asserts that the report exposes exactly one step.
            _report.Steps.Single().Cancel();
            var ex = Assert.Throws<OperationCanceledException>(() => _report.EndRunCalibration(result));
            Assert.Equal("Operation has been canceled.", ex.Message);
        }

        [Fact]
        public void FailuresAreThrown()
        {
            Assert.Throws<InvalidOperationException>(() => _report.RunCalibrationBlocking(Array.Empty<ICalibrationParameter>()));
            // Canceling a task that isn't running leaves a pending error in the instrument, and
            // the next run must surface it.
            _instrument.CancelTiltCalibration(5);
            Assert.Throws<InvalidOperationException>(() => _report.RunCalibrationBlocking(new[] { _parameter }));
            _instrument.IsConnected = false;
            Assert.Throws<InvalidOperationException>(() => _report.RunCalibrationBlocking(new[] { _parameter }));
            // None of the failed runs may leave a calibration type set.
            Assert.Equal(CalibrationType.None, _calibrationBase.ActiveCalibrationType);
        }
    }
}
