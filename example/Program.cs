/*
 * Reads a comma-separated capture file to fill the host's categories, colours, metrics,
 * per-capture layouts and DSP counter tables, then reports how the DSP plug-in answers for each
 * metric. It then raises DataProcessed once per capture and processor present in the file, and
 * pumps the GLib loop so the plug-in's queued layout work runs. Finally it prints each capture's
 * groups, tracks, header colours, draw modes, bounds and points. The host state shared through
 * SdpApp must be filled before the plug-in is asked anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Sdp;

namespace DSPExample
{
    /// <summary>
    /// Does the host program's part for the DSP plug-in, through the host's stand-in: fills it from
    /// a capture file, asks the plug-in about each metric, raises DataProcessed for each capture and
    /// processor type, and prints the groups and tracks that the plug-in added.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// These three arrays are parallel and indexed by processor index, 0 to 2 in the order of
        /// DSP_METRIC_CATEGORY_NAME_LIST, so index 1 picks the SDSP buffer type, model and counter
        /// table together.
        /// </summary>
        private static readonly uint[] m_bufferTypes = { SDPCore.BUFFER_TYPE_ADSP_DATA, SDPCore.BUFFER_TYPE_SDSP_DATA, SDPCore.BUFFER_TYPE_CDSP_DATA };
        private static readonly string[] m_modelNames = { SDPCore.ADSP_MODEL_NAME, SDPCore.SDSP_MODEL_NAME, SDPCore.CDSP_MODEL_NAME };
        private static readonly string[] m_tableNames = { SDPCore.ADSP_MODEL_COUNTERS_NAME, SDPCore.SDSP_MODEL_COUNTERS_NAME, SDPCore.CDSP_MODEL_TABLE_COUNTERS_NAME };

        public static int Main(string[] args)
        {
            // Any other argument count prints usage and exits with code 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono DSPExample.exe <capture file>");
                return 2;
            }

            // 1) Fill the host's metrics, colours, layouts and data model from the file.
            List<uint> metricIDs = new List<uint>();
            // Sorted collections make events go out by ascending capture ID and, within a capture,
            // in ADSP, SDSP, CDSP order, whatever the file's row order.
            SortedDictionary<uint, SortedSet<int>> captures = new SortedDictionary<uint, SortedSet<int>>();
            DataModel dataModel = SdpApp.ConnectionManager.GetDataModel();
            foreach (string line in File.ReadLines(args[0]))
            {
                // Each field is trimmed, so "metric, 100" works; a line whose first field is none
                // of the three kinds, including a blank line, is skipped.
                string[] fields = line.Split(',').Select(s => s.Trim()).ToArray();
                if (fields[0] == "category")
                {
                    uint categoryID = uint.Parse(fields[1]);
                    SdpApp.ConnectionManager.AddMetricCategory(categoryID, fields[2]);
                    // Every field from the fourth on is one colour component, parsed with the
                    // invariant culture so "0.5" reads the same in any locale.
                    SdpApp.ModelManager.ConnectionModel.SetMetricCategoryColor(categoryID, fields.Skip(3).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray());
                }
                else if (fields[0] == "metric")
                {
                    uint metricID = uint.Parse(fields[1]);
                    metricIDs.Add(metricID);
                    SdpApp.ConnectionManager.AddMetric(metricID, fields[2], uint.Parse(fields[3]));
                }
                else if (fields[0] == "counter")
                {
                    // A processor name outside the list gives -1, and the array lookups below then
                    // fail.
                    int processor = Array.IndexOf(SDPCore.DSP_METRIC_CATEGORY_NAME_LIST, fields[1]);
                    uint captureID = uint.Parse(fields[2]);
                    if (!captures.ContainsKey(captureID))
                    {
                        captures[captureID] = new SortedSet<int>();
                        // The layout is made on a capture's first counter row, so it exists before
                        // any event for that capture is raised; the tests show that a layout added
                        // after the event gets no groups.
                        SdpApp.ModelManager.TraceModel.GroupLayoutControllers[(int)captureID] = new GroupLayoutController();
                    }
                    captures[captureID].Add(processor);
                    // Counter fields are stored as the file's strings, unparsed; the row is keyed
                    // by capture ID so the plug-in can pick one capture's rows.
                    dataModel.GetModelObject(dataModel.GetModel(m_modelNames[processor]), m_tableNames[processor]).Add(new ModelObjectData
                    {
                        { SDPCore.DSP_MODEL_ATTRIB_CAPTURE_ID, fields[2] },
                        { SDPCore.DSP_MODEL_ATTRIB_METRIC_ID, fields[3] },
                        { SDPCore.DSP_MODEL_ATTRIB_TIMESTAMP, fields[4] },
                        { SDPCore.DSP_MODEL_ATTRIB_COUNTER_VALUE, fields[5] },
                    });
                }
            }

            // 2) Load the plug-in and ask it about each metric.
            DSPPlugin.DSPPlugin plugin = new DSPPlugin.DSPPlugin();
            // Metrics are printed in file order; a metric line that repeats an ID is printed
            // twice.
            foreach (uint metricID in metricIDs)
            {
                Metric metric = SdpApp.ConnectionManager.GetMetricByID(metricID);
                // The category lookup uses the dictionary indexer, so a metric whose category was
                // never registered throws here.
                MetricDescription description = new MetricDescription { CategoryName = SdpApp.ConnectionManager.GetMetricCategoryByID(metric.GetProperties().categoryID).GetProperties().name };
                Console.WriteLine("metric {0} ({1}): handled {2}, display name \"{3}\", track {4}", metricID, description.CategoryName,
                    plugin.HandlesMetric(description), plugin.MetricDisplayName(metric), plugin.GetMetricTrackType(description));
            }

            // 3) Hand each processed buffer to the plug-in, run the queued GTK work, print the layouts.
            foreach (KeyValuePair<uint, SortedSet<int>> capture in captures)
            {
                foreach (int processor in capture.Value)
                {
                    // RaiseDataProcessed invokes only attached handlers, so the plug-in must exist
                    // before this loop or the event is lost.
                    SdpApp.EventsManager.ConnectionEvents.RaiseDataProcessed(null, new DataProcessedEventArgs { CaptureID = capture.Key, BufferCategory = m_bufferTypes[processor] });
                }
            }
            // Iteration(false) runs one pending source without blocking and returns false once
            // nothing is pending; the plug-in's groups and tracks appear only after this.
            while (GLib.MainContext.Iteration(false))
            {
            }
            foreach (uint captureID in captures.Keys)
            {
                Console.WriteLine("capture {0}", captureID);
                foreach (GroupController group in SdpApp.ModelManager.TraceModel.GroupLayoutControllers[(int)captureID].Groups)
                {
                    Console.WriteLine("  group \"{0}\"", group.Name);
                    foreach (GraphTrackController track in group.Tracks)
                    {
                        Cairo.Color color = track.View.ControlPanelHeaderBackColor;
                        foreach (KeyValuePair<string, DataPointList> data in track.MetricData)
                        {
                            // Bounds print as "min..max", or "none" when the plug-in set none.
                            Console.WriteLine("    track \"{0}\": header colour ({1}, {2}, {3}), {4}, bounds {5}", data.Key, color.R, color.G, color.B, track.Mode,
                                track.DataBounds == null ? "none" : string.Join("..", track.DataBounds));
                            Console.WriteLine("      points {0}", string.Join(" ", data.Value.Select(p => "(" + p.Timestamp + ", " + p.Value + ")")));
                        }
                    }
                }
            }
            return 0;
        }
    }
}
