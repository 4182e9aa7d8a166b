// Stand-in for the desktop profiler that loads this plug-in: only the members of its Sdp API that
// the plug-in uses, plus the few that the host's side needs to feed it and read back what it did.
using System;
using System.Globalization;

namespace Sdp
{
    /// <summary>
    /// The host's services, one of each for the running application.
    /// </summary>
    public static class SdpApp
    {
        public static readonly EventsManager EventsManager = new EventsManager();
        public static readonly ConnectionManager ConnectionManager = new ConnectionManager();
        public static readonly ModelManager ModelManager = new ModelManager();
        public static readonly CommandManager CommandManager = new CommandManager();
    }

    /// <summary>
    /// Holds the host's groups of events.
    /// </summary>
    public class EventsManager
    {
        public readonly ConnectionEvents ConnectionEvents = new ConnectionEvents();
    }

    /// <summary>
    /// Events of the connection to the target.
    /// </summary>
    public class ConnectionEvents
    {
        /// <summary>
        /// Raised when a received buffer has been processed into the data model.
        /// </summary>
        public event EventHandler<DataProcessedEventArgs> DataProcessed;

        /// <summary>
        /// Called by the host once a buffer of a capture is processed.
        /// </summary>
        public void RaiseDataProcessed(object sender, DataProcessedEventArgs args)
        {
            DataProcessed?.Invoke(sender, args);
        }
    }

    /// <summary>
    /// Says which buffer category of which capture was processed.
    /// </summary>
    public class DataProcessedEventArgs : EventArgs
    {
        public uint BufferCategory { get; set; }
        public uint CaptureID { get; set; }
    }

    /// <summary>
    /// The host's constants for DSP buffers, models and metric categories.
    /// </summary>
    public static class SDPCore
    {
        public const int ADSP = 0;
        public const int SDSP = 1;
        public const int CDSP = 2;
        public static readonly string[] DSP_METRIC_CATEGORY_NAME_LIST = { "ADSP", "SDSP", "CDSP" };

        public const uint BUFFER_TYPE_ADSP_DATA = 10;
        public const uint BUFFER_TYPE_SDSP_DATA = 11;
        public const uint BUFFER_TYPE_CDSP_DATA = 12;

        public const string ADSP_MODEL_NAME = "ADSPModel";
        public const string SDSP_MODEL_NAME = "SDSPModel";
        public const string CDSP_MODEL_NAME = "CDSPModel";
        public const string ADSP_MODEL_COUNTERS_NAME = "ADSPCounters";
        public const string SDSP_MODEL_COUNTERS_NAME = "SDSPCounters";
        public const string CDSP_MODEL_TABLE_COUNTERS_NAME = "CDSPCounterTable";

        public const string DSP_MODEL_ATTRIB_CAPTURE_ID = "CaptureID";
        public const string DSP_MODEL_ATTRIB_METRIC_ID = "MetricID";
        public const string DSP_MODEL_ATTRIB_TIMESTAMP = "Timestamp";
        public const string DSP_MODEL_ATTRIB_COUNTER_VALUE = "CounterValue";
    }

    /// <summary>
    /// Converters of the data model's stored values.
    /// </summary>
    public static class Helpers
    {
        public static class UintConverter
        {
            public static uint Convert(string value)
            {
                return uint.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        public static class Int64Converter
        {
            public static long Convert(string value)
            {
                return long.Parse(value, CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// What the host asks of a plug-in that shows metrics.
    /// </summary>
    public interface IMetricPlugin
    {
        bool HandlesMetric(MetricDescription metricDesc);
        string MetricDisplayName(Metric m);
        MetricTrackType GetMetricTrackType(MetricDescription metricDesc);
        void StartCapture(MetricDescription metricDesc);
        void Shutdown();
        GroupLayoutController Container { get; set; }
    }

    /// <summary>
    /// The kind of track that shows a metric.
    /// </summary>
    public enum MetricTrackType
    {
        GRAPH
    }

    /// <summary>
    /// Describes a metric offered to the plug-ins.
    /// </summary>
    public class MetricDescription
    {
        public string CategoryName { get; set; }
    }
}
