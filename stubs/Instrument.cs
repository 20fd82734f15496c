// Stand-in for the X-Series instrument, a device that can't be had here; its diagnostics only take three seconds.
using System;

namespace XSeries.Device
{
    public record InstrumentTask(int Id);

    public class Instrument
    {
        private int _lastTaskId;
        private DateTime _lastTaskEnd;
        private volatile bool _canceled;
        private Exception _lastError;

        public bool IsConnected { get; set; } = true;

        public InstrumentTask RunDiagnostics()
        {
            _canceled = false;
            _lastTaskEnd = DateTime.UtcNow.AddSeconds(3);
            return new InstrumentTask(++_lastTaskId);
        }

        public bool IsTaskRunning(int taskId) => taskId == _lastTaskId && !_canceled && DateTime.UtcNow < _lastTaskEnd;

        public void CancelTiltCalibration(int taskId)
        {
            if (IsTaskRunning(taskId))
            {
                _canceled = true;
            }
            else
            {
                _lastError = new InvalidOperationException($"Task {taskId} is not running.");
            }
        }

        public string GetDiagnostics() => $"{{\"task\":{_lastTaskId},\"canceled\":{(_canceled ? "true" : "false")}}}";

        public Exception RequestLastErrorExceptionAndDelete()
        {
            var error = _lastError;
            _lastError = null;
            return error;
        }
    }
}
