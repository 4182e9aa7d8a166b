/*
 * Tests the DSP plug-in's category claims and the groups and tracks it builds from the three DSP
 * counter tables. The static constructor registers four categories, colours for the three DSP ones
 * and four metrics, then makes the single plug-in instance. Each test writes rows, adds a layout,
 * raises DataProcessed and pumps the loop through the helpers, and then reads the layout back. The
 * capture IDs are distinct across tests because the data model and layouts persist between them.
 */
using System.Linq;
using Sdp;
using Xunit;

namespace DSPPlugin.Tests
{
    /// <summary>
    /// Drives the plug-in as its host does: fills the host's stand-in, raises DataProcessed and pumps
    /// the GLib loop. The plug-in's handler stays attached for good, so one instance serves every
    /// test, and each test uses captures of its own.
    /// </summary>
    public class DSPPluginTests
    {
        /// <summary>
        /// These arrays are passed to the host as category colours, and AssertTrack compares each
        /// track header against the same values.
        /// </summary>
        private static readonly double[] m_adspColor = { 0.1, 0.2, 0.3 };
        private static readonly double[] m_sdspColor = { 0.4, 0.5, 0.6 };
        private static readonly double[] m_cdspColor = { 0.7, 0.8, 0.9 };
        private static readonly DSPPlugin m_plugin;

        static DSPPluginTests()
        {
            ConnectionManager connection = SdpApp.ConnectionManager;
            connection.AddMetricCategory(1, "ADSP");
            connection.AddMetricCategory(2, "SDSP");
            connection.AddMetricCategory(3, "CDSP");
            // GPU is registered with no colour and no metric, as a category the plug-in must not
            // claim.
            connection.AddMetricCategory(4, "GPU");
            SdpApp.ModelManager.ConnectionModel.SetMetricCategoryColor(1, m_adspColor);
            SdpApp.ModelManager.ConnectionModel.SetMetricCategoryColor(2, m_sdspColor);
            SdpApp.ModelManager.ConnectionModel.SetMetricCategoryColor(3, m_cdspColor);
            connection.AddMetric(100, "adsp.load", 1);
            connection.AddMetric(101, "adsp.clock", 1);
            connection.AddMetric(200, "sdsp.load", 2);
            connection.AddMetric(300, "cdsp.load", 3);
            m_plugin = new DSPPlugin();
        }

        /// <summary>
        /// Appends one row to the named table, making the model or table on first use; all values
        /// are stored as strings, as the host stores them.
        /// </summary>
        private static void AddRow(string model, string table, uint captureID, uint metricID, long timestamp, uint value)
        {
            DataModel dataModel = SdpApp.ConnectionManager.GetDataModel();
            dataModel.GetModelObject(dataModel.GetModel(model), table).Add(new ModelObjectData
            {
                { SDPCore.DSP_MODEL_ATTRIB_CAPTURE_ID, captureID.ToString() },
                { SDPCore.DSP_MODEL_ATTRIB_METRIC_ID, metricID.ToString() },
                { SDPCore.DSP_MODEL_ATTRIB_TIMESTAMP, timestamp.ToString() },
                { SDPCore.DSP_MODEL_ATTRIB_COUNTER_VALUE, value.ToString() },
            });
        }

        /// <summary>
        /// Replaces any layout already held for the capture; it must be added before the event is
        /// raised for the plug-in to use it.
        /// </summary>
        private static GroupLayoutController AddLayout(uint captureID)
        {
            GroupLayoutController layout = new GroupLayoutController();
            SdpApp.ModelManager.TraceModel.GroupLayoutControllers[(int)captureID] = layout;
            return layout;
        }

        private static void RaiseDataProcessed(uint captureID, uint bufferCategory)
        {
            SdpApp.EventsManager.ConnectionEvents.RaiseDataProcessed(null, new DataProcessedEventArgs { CaptureID = captureID, BufferCategory = bufferCategory });
        }

        /// <summary>
        /// Runs pending GLib work until none is left, so that the plug-in's queued layout changes
        /// take effect before the assertions.
        /// </summary>
        private static void RunQueuedWork()
        {
            while (GLib.MainContext.Iteration(false))
            {
            }
        }

        /// <summary>
        /// Requires exactly one track holding the metric, since Single throws on none or several.
        /// Points are flattened to timestamp, value pairs with the value cast to long, so the given
        /// values must be whole. The header must carry the category colour and the mode must be
        /// Spline; null bounds mean that none were set.
        /// </summary>
        private static void AssertTrack(GroupController group, string metricName, double[] color, long[] bounds, params long[] timestampsAndValues)
        {
            GraphTrackController track = group.Tracks.Single(t => t.MetricData.ContainsKey(metricName));
            Assert.Equal(timestampsAndValues, track.MetricData[metricName].SelectMany(p => new[] { p.Timestamp, (long)p.Value }));
            Assert.Equal(new Cairo.Color(color[0], color[1], color[2]), track.View.ControlPanelHeaderBackColor);
            Assert.Equal(GraphTrackController.DrawMode.Spline, track.Mode);
            Assert.Equal(bounds, track.DataBounds);
        }

        /// <summary>
        /// The claim rests on the description's category name alone, not on the registered
        /// categories.
        /// </summary>
        [Fact]
        public void ClaimsOnlyTheThreeDspCategories()
        {
            Assert.True(m_plugin.HandlesMetric(new MetricDescription { CategoryName = "ADSP" }));
            Assert.True(m_plugin.HandlesMetric(new MetricDescription { CategoryName = "SDSP" }));
            Assert.True(m_plugin.HandlesMetric(new MetricDescription { CategoryName = "CDSP" }));
            Assert.False(m_plugin.HandlesMetric(new MetricDescription { CategoryName = "GPU" }));
        }

        /// <summary>
        /// Capture 2's ADSP row, at timestamp 5 with value 99, must appear in no track, which
        /// checks that rows are filtered by capture.
        /// </summary>
        [Fact]
        public void EachDspBufferAddsItsGroupFromItsOwnTableAndCapture()
        {
            GroupLayoutController layout = AddLayout(1);
            AddRow(SDPCore.ADSP_MODEL_NAME, SDPCore.ADSP_MODEL_COUNTERS_NAME, 1, 100, 10, 5);
            AddRow(SDPCore.ADSP_MODEL_NAME, SDPCore.ADSP_MODEL_COUNTERS_NAME, 1, 101, 20, 1);
            AddRow(SDPCore.ADSP_MODEL_NAME, SDPCore.ADSP_MODEL_COUNTERS_NAME, 1, 100, 30, 7);
            AddRow(SDPCore.ADSP_MODEL_NAME, SDPCore.ADSP_MODEL_COUNTERS_NAME, 2, 100, 5, 99);
            AddRow(SDPCore.SDSP_MODEL_NAME, SDPCore.SDSP_MODEL_COUNTERS_NAME, 1, 200, 40, 2);
            AddRow(SDPCore.SDSP_MODEL_NAME, SDPCore.SDSP_MODEL_COUNTERS_NAME, 1, 200, 50, 3);
            AddRow(SDPCore.CDSP_MODEL_NAME, SDPCore.CDSP_MODEL_TABLE_COUNTERS_NAME, 1, 300, 60, 4);
            AddRow(SDPCore.CDSP_MODEL_NAME, SDPCore.CDSP_MODEL_TABLE_COUNTERS_NAME, 1, 300, 80, 6);

            RaiseDataProcessed(1, SDPCore.BUFFER_TYPE_ADSP_DATA);
            RaiseDataProcessed(1, SDPCore.BUFFER_TYPE_SDSP_DATA);
            RaiseDataProcessed(1, SDPCore.BUFFER_TYPE_CDSP_DATA);
            RunQueuedWork();

            // Groups follow the order in which the events were raised.
            Assert.Equal(new[] { "ADSP Metrics", "SDSP Metrics", "CDSP Metrics" }, layout.Groups.Select(g => g.Name));
            Assert.Equal(2, layout.Groups[0].Tracks.Count);
            // Both ADSP tracks get bounds 10..30, the least and greatest timestamps of the group's
            // rows for capture 1 (10, 20, 30), even though adsp.clock's only point is at 20.
            AssertTrack(layout.Groups[0], "adsp.load", m_adspColor, new long[] { 10, 30 }, 10, 5, 30, 7);
            AssertTrack(layout.Groups[0], "adsp.clock", m_adspColor, new long[] { 10, 30 }, 20, 1);
            Assert.Single(layout.Groups[1].Tracks);
            AssertTrack(layout.Groups[1], "sdsp.load", m_sdspColor, new long[] { 40, 50 }, 40, 2, 50, 3);
            Assert.Single(layout.Groups[2].Tracks);
            AssertTrack(layout.Groups[2], "cdsp.load", m_cdspColor, new long[] { 60, 80 }, 60, 4, 80, 6);
        }

        /// <summary>
        /// Three cases: buffer category 99 is not a DSP type; the layout for capture 4 is added
        /// after its event but before the loop runs; metric 999 is never registered, so its group
        /// is made without a track.
        /// </summary>
        [Fact]
        public void OtherBufferCaptureWithoutLayoutAndUnknownMetricAddNothing()
        {
            AddRow(SDPCore.ADSP_MODEL_NAME, SDPCore.ADSP_MODEL_COUNTERS_NAME, 3, 100, 10, 5);
            GroupLayoutController otherBuffer = AddLayout(3);
            RaiseDataProcessed(3, 99);
            RunQueuedWork();
            Assert.Empty(otherBuffer.Groups);

            AddRow(SDPCore.ADSP_MODEL_NAME, SDPCore.ADSP_MODEL_COUNTERS_NAME, 4, 100, 10, 5);
            RaiseDataProcessed(4, SDPCore.BUFFER_TYPE_ADSP_DATA);
            GroupLayoutController lateLayout = AddLayout(4);
            RunQueuedWork();
            Assert.Empty(lateLayout.Groups);

            AddRow(SDPCore.ADSP_MODEL_NAME, SDPCore.ADSP_MODEL_COUNTERS_NAME, 5, 999, 10, 5);
            GroupLayoutController unknownMetric = AddLayout(5);
            RaiseDataProcessed(5, SDPCore.BUFFER_TYPE_ADSP_DATA);
            RunQueuedWork();
            Assert.Empty(unknownMetric.Groups.Single().Tracks);
        }

        /// <summary>
        /// Two rows at the same timestamp 7 keep both points but leave the bounds unset.
        /// </summary>
        [Fact]
        public void SingleTimestampSetsNoBounds()
        {
            GroupLayoutController layout = AddLayout(6);
            AddRow(SDPCore.SDSP_MODEL_NAME, SDPCore.SDSP_MODEL_COUNTERS_NAME, 6, 200, 7, 1);
            AddRow(SDPCore.SDSP_MODEL_NAME, SDPCore.SDSP_MODEL_COUNTERS_NAME, 6, 200, 7, 2);
            RaiseDataProcessed(6, SDPCore.BUFFER_TYPE_SDSP_DATA);
            RunQueuedWork();
            AssertTrack(layout.Groups.Single(), "sdsp.load", m_sdspColor, null, 7, 1, 7, 2);
        }
    }
}
