// Stand-in for the desktop profiler that loads this plug-in: its models, commands and the layout of
// groups and graph tracks, keeping what the commands add instead of drawing it.
using System.Collections.Generic;

namespace Sdp
{
    /// <summary>
    /// Holds the host's models.
    /// </summary>
    public class ModelManager
    {
        public readonly TraceModel TraceModel = new TraceModel();
        public readonly ConnectionModel ConnectionModel = new ConnectionModel();
    }

    /// <summary>
    /// The layout of each loaded capture, by capture ID.
    /// </summary>
    public class TraceModel
    {
        public readonly Dictionary<int, GroupLayoutController> GroupLayoutControllers = new Dictionary<int, GroupLayoutController>();
    }

    /// <summary>
    /// The RGB colour that the host shows for each metric category.
    /// </summary>
    public class ConnectionModel
    {
        private Dictionary<uint, double[]> m_categoryColors = new Dictionary<uint, double[]>();

        public void SetMetricCategoryColor(uint categoryID, double[] color)
        {
            m_categoryColors[categoryID] = color;
        }

        public double[] GetMetricCategoryColor(uint categoryID)
        {
            return m_categoryColors[categoryID];
        }
    }

    /// <summary>
    /// A change to the layout, run by the command manager.
    /// </summary>
    public abstract class Command
    {
        public abstract void Execute();
    }

    public class CommandManager
    {
        public void ExecuteCommand(Command command)
        {
            command.Execute();
        }
    }

    /// <summary>
    /// Adds a named group to a capture's layout.
    /// </summary>
    public class AddGroupCommand : Command
    {
        public GroupLayoutController Container { get; set; }
        public string GroupName { get; set; }
        public GroupController Result { get; private set; }

        public override void Execute()
        {
            Result = new GroupController(GroupName);
            Container.Groups.Add(Result);
        }
    }

    public enum TrackType
    {
        Graph
    }

    /// <summary>
    /// Adds a track to a group; graph tracks are the only type.
    /// </summary>
    public class AddTrackToGroupCommand : Command
    {
        public GroupController Container { get; set; }
        public IMetricPlugin MetricPlugin { get; set; }
        public TrackType TrackType { get; set; }
        public GraphTrackController Result { get; private set; }

        public override void Execute()
        {
            Result = new GraphTrackController();
            Container.Tracks.Add(Result);
        }
    }

    /// <summary>
    /// Adds a metric, by name, to a track, which can then take that metric's data.
    /// </summary>
    public class AddMetricToTrackCommand : Command
    {
        public GraphTrackController Container { get; set; }
        public uint MetricId { get; set; }
        public string MetricName { get; set; }
        public uint PID { get; set; }

        public override void Execute()
        {
            Container.MetricData[MetricName] = new DataPointList();
        }
    }

    /// <summary>
    /// The groups of one capture's layout.
    /// </summary>
    public class GroupLayoutController
    {
        public readonly List<GroupController> Groups = new List<GroupController>();
    }

    /// <summary>
    /// A named group of tracks.
    /// </summary>
    public class GroupController
    {
        public readonly string Name;
        public readonly List<GraphTrackController> Tracks = new List<GraphTrackController>();

        public GroupController(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// The view of a track.
    /// </summary>
    public class TrackView
    {
        public Cairo.Color ControlPanelHeaderBackColor { get; set; }
    }

    /// <summary>
    /// A track that graphs the data of its metrics.
    /// </summary>
    public class GraphTrackController
    {
        public enum DrawMode
        {
            Line,
            Spline
        }

        public readonly TrackView View = new TrackView();
        public readonly Dictionary<string, DataPointList> MetricData = new Dictionary<string, DataPointList>();
        public DrawMode Mode { get; private set; }
        public long[] DataBounds { get; private set; }

        public void SetDrawMode(DrawMode mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// Adds points to a metric already added to this track.
        /// </summary>
        public void AddTransientMetricData(string metricName, DataPointList points)
        {
            MetricData[metricName].AddRange(points);
        }

        public void SetDataBounds(long min, long max)
        {
            DataBounds = new long[] { min, max };
        }
    }

    public class DataPointList : List<DataPoint>
    {
    }

    /// <summary>
    /// A counter value at a timestamp.
    /// </summary>
    public class DataPoint
    {
        public readonly long Timestamp;
        public readonly double Value;

        public DataPoint(long timestamp, double value)
        {
            Timestamp = timestamp;
            Value = value;
        }
    }
}
