/*
 * Builds a system calibration report over the X-series sensor driver, optionally sets the report
 * path from the first argument, runs the report to completion, and prints the report path or the
 * error message.
 */
#:project ../src/Brimeto.Ssi.Driver.csproj
// Does the host's part on the instrument stand-in: loads the driver and runs the system calibration report.
using System.Diagnostics;
using Brimeto.Ssi.Driver.CSharpDrivers.XSeries.Implementation;
using Brimeto.Ssi.DriverCommon;
using Brimeto.Ssi.Interfaces.Calibration;
using XSeries.Device;

// The true argument sends trace output to standard error.
Trace.Listeners.Add(new ConsoleTraceListener(true));
var report = new SystemCalibrationReport(new XSeriesSensorImpl(new Instrument()), new SsiCalibrationBase());
var parameter = (ICalibrationParameterReportFilePath)report.CreateParameter(CalibrationParameterType.ReportFilePath);
if (args.Length > 0)
{
    parameter.ReportFilePath = args[0];
}
Console.CancelKeyPress += (_, e) =>
{
    // Keeps the process alive on Ctrl+C so cancelling the first step can end the run.
    e.Cancel = true;
    report.Steps.First().Cancel();
};
try
{
    report.RunCalibrationBlocking([parameter]);
    Console.WriteLine($"Report written to {parameter.ReportFilePath}");
}
catch (Exception ex)
{
    Console.WriteLine(ex.Message);
}
