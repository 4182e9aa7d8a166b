// Stand-in for the desktop profiler that loads this plug-in: its connection manager, metrics and
// in-memory data model, keeping what the host gives them.
using System.Collections.Generic;
using System.Linq;

namespace Sdp
{
    /// <summary>
    /// Holds the known metrics, their categories and the data model of the connection.
    /// </summary>
    public class ConnectionManager
    {
        private Dictionary<uint, Metric> m_metrics = new Dictionary<uint, Metric>();
        private Dictionary<uint, MetricCategory> m_categories = new Dictionary<uint, MetricCategory>();
        private DataModel m_dataModel = new DataModel();

        /// <summary>
        /// Registers a metric category.
        /// </summary>
        public void AddMetricCategory(uint id, string name)
        {
            m_categories[id] = new MetricCategory(new MetricCategoryProperties { id = id, name = name });
        }

        /// <summary>
        /// Registers a metric of a category.
        /// </summary>
        public void AddMetric(uint id, string name, uint categoryID)
        {
            m_metrics[id] = new Metric(new MetricProperties { name = name, categoryID = categoryID });
        }

        /// <summary>
        /// Returns the metric with this ID, or null when none is known.
        /// </summary>
        public Metric GetMetricByID(uint id)
        {
            Metric metric;
            return m_metrics.TryGetValue(id, out metric) ? metric : null;
        }

        public MetricCategory GetMetricCategoryByID(uint id)
        {
            return m_categories[id];
        }

        public MetricCategory GetMetricCategoryByName(string name)
        {
            return m_categories.Values.First(c => c.GetProperties().name == name);
        }

        public DataModel GetDataModel()
        {
            return m_dataModel;
        }
    }

    /// <summary>
    /// A metric known to the host.
    /// </summary>
    public class Metric
    {
        private MetricProperties m_properties;

        public Metric(MetricProperties properties)
        {
            m_properties = properties;
        }

        public MetricProperties GetProperties()
        {
            return m_properties;
        }
    }

    public class MetricProperties
    {
        public string name;
        public uint categoryID;
    }

    /// <summary>
    /// A category of metrics known to the host.
    /// </summary>
    public class MetricCategory
    {
        private MetricCategoryProperties m_properties;

        public MetricCategory(MetricCategoryProperties properties)
        {
            m_properties = properties;
        }

        public MetricCategoryProperties GetProperties()
        {
            return m_properties;
        }
    }

    public class MetricCategoryProperties
    {
        public string name;
        public uint id;
    }

    /// <summary>
    /// The data model: models by name, each holding tables (model objects) by name. A model or
    /// table is made empty on first use.
    /// </summary>
    public class DataModel
    {
        private Dictionary<string, Model> m_models = new Dictionary<string, Model>();

        public Model GetModel(string name)
        {
            if (!m_models.ContainsKey(name))
            {
                m_models[name] = new Model();
            }
            return m_models[name];
        }

        public ModelObject GetModelObject(Model model, string name)
        {
            if (!model.ContainsKey(name))
            {
                model[name] = new ModelObject();
            }
            return model[name];
        }

        /// <summary>
        /// Returns the rows of the table whose attribute holds this value.
        /// </summary>
        public ModelObjectDataList GetModelObjectData(ModelObject modelObject, string attribute, string value)
        {
            ModelObjectDataList list = new ModelObjectDataList();
            list.AddRange(modelObject.Where(row => row.GetValue(attribute) == value));
            return list;
        }
    }

    /// <summary>
    /// A model: its tables by name.
    /// </summary>
    public class Model : Dictionary<string, ModelObject>
    {
    }

    /// <summary>
    /// A table of the data model: its rows.
    /// </summary>
    public class ModelObject : List<ModelObjectData>
    {
    }

    public class ModelObjectDataList : List<ModelObjectData>
    {
    }

    /// <summary>
    /// A row of a table: its values by attribute name.
    /// </summary>
    public class ModelObjectData : Dictionary<string, string>
    {
        public string GetValue(string attribute)
        {
            string value;
            return TryGetValue(attribute, out value) ? value : null;
        }
    }
}
