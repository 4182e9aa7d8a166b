using System.Collections.Generic;
using System.Linq;
using Sdp;
using Gtk;


namespace DSPPlugin
{
    /// <summary>
    /// This class handles the graphing of DSP metric data for a particular "Capture" generated from TRACE32 software.
    /// </summary>
    public class DSPCaptureData
    {
        /// <summary>
        /// DataBounds structure stores the min and max timestamps of the metric data
        /// </summary>
        public struct DataBounds
        {
            public long min;
            public long max;

            public DataBounds(long min, long max)
            {
                this.min = min;
                this.max = max;
            }
        }
        /// <summary>
        /// This member stores the unique identifier of the trace32 capture that is associated to this object, so each DSPCaptureData object corresponed to a capture
        /// </summary>
        private uint m_captureID;

        /// <summary>
        /// This member stores the min, and max timestamps for the data contained in this capture, it will be used to calculate the Zoom parameters
        /// </summary>
        private DataBounds m_dataBounds = new DataBounds(long.MaxValue, long.MinValue);

        /// <summary>
        /// This member is a dictionary of metric data for each metric group. It stores raw captured data points for the graphs to process. It is populated from the SDPTraceClient when DSP data is received from the target
        /// </summary>
        private Dictionary<uint, DataPointList> m_counterData = new Dictionary<uint, DataPointList>();

        /// <summary>
        /// This member is a dictionary of metric graph controllers for each metric group. Each controller is responsible for showing a set of DSP metric data on a graph.
        /// </summary>
        private Dictionary<uint, GraphTrackController> m_graphControllers = new Dictionary<uint, GraphTrackController>();

        private Dictionary<int, Sdp.GroupController> m_groupController = new Dictionary<int, Sdp.GroupController>();

        /// <summary>
        /// One instance is meant per capture ID; it starts with no groups, tracks or data.
        /// </summary>
        public DSPCaptureData(uint captureID)
        {
            this.m_captureID = captureID;
            this.m_groupController.Clear();
        }

        /// <summary>
        /// This method takes in new data points from the DSP buffer processor.
        /// </summary>
        /// <param name="metricID"> The metric ID from the DSP data packet that comes from the buffer processor</param>
        /// <param name="timestamp"> The timestamp of the data packet from the buffer processor</param>
        /// <param name="data"> The counter value from the buffer processor</param>
        public void AddData(uint metricID, long timestamp, uint data)
        {
            // Each metric gets its own list on first sight, so the lists keep points in arrival
            // order, and duplicate timestamps are kept, not merged.
            if (!m_counterData.ContainsKey(metricID))
            {
                m_counterData[metricID] = new DataPointList();
            }

            m_counterData[metricID].Add(new DataPoint(timestamp, data));

            // Bounds span every metric in this capture, so all graphs share one time range for
            // zooming.
            if (timestamp < m_dataBounds.min)
            {
                m_dataBounds.min = timestamp;
            }

            if (timestamp > m_dataBounds.max)
            {
                m_dataBounds.max = timestamp;
            }
        }

         /// <summary>
        /// This method should be called after all data for this capture (from ADSP, SDSP, CDSP buffers) has been recevied and AddData() has been called. It will
        /// add the new data to the new track controllers based on the existing layout structure of the app.
        /// </summary>
        public void AddDataToTracks(string metricCategoryNameforGroup)
        {
            // With no layout controller registered for this capture there is no view to add groups
            // to, so the collected data is dropped without drawing anything.
            if (!SdpApp.ModelManager.TraceModel.GroupLayoutControllers.ContainsKey((int)m_captureID))
            {
                return;
            }

            // The track and group commands change GTK widgets, so they run on the GTK main thread;
            // this method returns before the delegate runs and must not rely on the groups
            // existing yet.
            Gtk.Application.Invoke(delegate
            {
                GroupLayoutController containerController = SdpApp.ModelManager.TraceModel.GroupLayoutControllers[(int)m_captureID];
                // A category name matching none of the three lists leaves the index at 0, so such
                // data shares the slot of whichever processor type has index 0.
                int IndexForGroup = 0;
                if (string.Compare(metricCategoryNameforGroup, SDPCore.DSP_METRIC_CATEGORY_NAME_LIST[SDPCore.ADSP]) == 0)
                {
                    IndexForGroup = SDPCore.ADSP;
                }
                else if (string.Compare(metricCategoryNameforGroup, SDPCore.DSP_METRIC_CATEGORY_NAME_LIST[SDPCore.SDSP]) == 0)
                {
                    IndexForGroup = SDPCore.SDSP;
                }
                else if (string.Compare(metricCategoryNameforGroup, SDPCore.DSP_METRIC_CATEGORY_NAME_LIST[SDPCore.CDSP]) == 0)
                {
                    IndexForGroup = SDPCore.CDSP;
                }
                // At most one group per processor type is added for this object; a second call
                // with the same category returns without adding or plotting anything.
                if (m_groupController.ContainsKey(IndexForGroup))
                {
                    return;
                }
                
                AddGroupCommand addGroupCommand = new AddGroupCommand();
                addGroupCommand.Container = containerController;
                addGroupCommand.GroupName = metricCategoryNameforGroup + " Metrics";
                SdpApp.CommandManager.ExecuteCommand(addGroupCommand);
                // The group controller must be stored before the loop below, which looks it up by
                // the same index to hold every new track.
                m_groupController.Add(IndexForGroup, addGroupCommand.Result);

                // Go through each metric, add a new track controller if needed, and plot its data in the track.
                Dictionary<uint, DataPointList>.Enumerator iter = m_counterData.GetEnumerator();
                while (iter.MoveNext())
                {
                    uint metricID = iter.Current.Key;
                    DataPointList results = iter.Current.Value;
                    Metric metric = SdpApp.ConnectionManager.GetMetricByID(metricID);
                    // Metrics unknown to the connection manager are skipped and get no track.
                    if (metric != null)
                    {
                        // First, we need to create a new track controller since we haven't seen data for this metric before
                        if (!m_graphControllers.ContainsKey(metricID))
                        {
                            // 2) Create new track in container controller
                            AddTrackToGroupCommand addTrackCommand = new AddTrackToGroupCommand();
                            addTrackCommand.Container = m_groupController[IndexForGroup];
                            addTrackCommand.MetricPlugin = null;
                            addTrackCommand.TrackType = TrackType.Graph;
                            SdpApp.CommandManager.ExecuteCommand(addTrackCommand);

                            // Save the new track controller
                            m_graphControllers[metricID] = addTrackCommand.Result as GraphTrackController;
                        }

                        // 3) Plot metric data in track
                        GraphTrackController myController = m_graphControllers[metricID];
                        if (results != null)
                        {
                            // The header colour comes from the metric's category, looked up by ID,
                            // then by name, then back to an ID for the colour table.
                            string theDataCategory = SdpApp.ConnectionManager.GetMetricCategoryByID(metric.GetProperties().categoryID).GetProperties().name;
                            double[] color = SdpApp.ModelManager.ConnectionModel.GetMetricCategoryColor(SdpApp.ConnectionManager.GetMetricCategoryByName(theDataCategory).GetProperties().id);
                            myController.View.ControlPanelHeaderBackColor = new Cairo.Color(color[0], color[1], color[2]);
                            string metricName = metric.GetProperties().name;

                            AddMetricToTrackCommand addMetricCommand = new AddMetricToTrackCommand();
                            addMetricCommand.Container = myController;
                            // Metric ID and PID are passed as 0; the data is identified by metric
                            // name in AddTransientMetricData below, so the name must match the one
                            // registered here.
                            addMetricCommand.MetricId = 0;
                            addMetricCommand.MetricName = metricName;
                            addMetricCommand.PID = 0;
                            SdpApp.CommandManager.ExecuteCommand(addMetricCommand);

                            myController.SetDrawMode(GraphTrackController.DrawMode.Spline);
                            myController.AddTransientMetricData(metricName, m_counterData[metricID]);
                            // Passing the bounds only when min < max skips the inverted empty
                            // state and a single-timestamp capture, where a zero-width range could
                            // not be scaled; e.g. min 1000 and max 1000 leave the track's own
                            // bounds unchanged.
                            if (m_dataBounds.min < m_dataBounds.max)
                            {
                                myController.SetDataBounds(m_dataBounds.min, m_dataBounds.max);
                            }
                        }
                    }
                }
            }
            );
        }
    }
}
