// Stand-in for the data access library's data sources (SQL, JSON, ORM), their XML serializer and connection parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native;
using DevExpress.DataAccess.Sql;
using DevExpress.XtraReports.Native;

namespace DevExpress.XtraReports.Native {
	public interface IExtensionsProvider { }
}
namespace DevExpress.DataAccess.Sql {
	public interface IDBSchemaProviderEx { }
	/// <summary>
	/// Here a query is only a name and an SQL text. In the data access library, SqlQuery is
	/// abstract, and SQL text belongs to its CustomSqlQuery subclass.
	/// </summary>
	public class SqlQuery {
		public SqlQuery(string name, string sql) {
			Name = name;
			Sql = sql;
		}
		public string Name { get; }
		public string Sql { get; }
	}
	/// <summary>
	/// Holds only a connection name and a query list. The library's SqlDataSource also has
	/// connection parameters and a Fill method that loads result sets from the database.
	/// </summary>
	public class SqlDataSource {
		public string ConnectionName { get; set; }
		public List<SqlQuery> Queries { get; } = new List<SqlQuery>();
	}
}
namespace DevExpress.DataAccess.Native.Sql {
	// <SqlDataSource><Connection Name=".."/><Query Name="..">sql text</Query>...</SqlDataSource>
	public class SqlDataSourceSerializer {
		public SqlDataSourceSerializer(SqlDataSource sqlDataSource) {
			SqlDataSource = sqlDataSource;
		}
		public SqlDataSource SqlDataSource { get; }
		public virtual XElement SaveToXml(IExtensionsProvider extensionProvider) {
			var element = new XElement("SqlDataSource");
			if(SqlDataSource.ConnectionName != null)
				element.Add(new XElement("Connection", new XAttribute("Name", SqlDataSource.ConnectionName)));
			element.Add(SqlDataSource.Queries.Select(q => new XElement("Query", new XAttribute("Name", q.Name), q.Sql)));
			return element;
		}
		public virtual void LoadFromXml(XElement element, IExtensionsProvider extensionProvider) {
			SqlDataSource.ConnectionName = (string)element.Element("Connection")?.Attribute("Name");
			SqlDataSource.Queries.Clear();
			SqlDataSource.Queries.AddRange(element.Elements("Query").Select(q => new SqlQuery((string)q.Attribute("Name"), q.Value)));
		}
	}
}
namespace DevExpress.DashboardCommon {
	public enum DataProcessingMode { Server, Client }
	public class CalculatedField {
		public string Name { get; set; }
		public string Expression { get; set; }
	}
	public interface IDashboardDataSource {
		string ComponentName { get; set; }
		DataProcessingMode DataProcessingMode { get; set; }
		IList<CalculatedField> CalculatedFields { get; }
	}
	public class DashboardSqlDataSource : SqlDataSource, IDashboardDataSource {
		public string ComponentName { get; set; }
		public DataProcessingMode DataProcessingMode { get; set; }
		public IList<CalculatedField> CalculatedFields { get; } = new List<CalculatedField>();
	}
	public class DashboardXpoDataSource {
		public string ConnectionString { get; set; }
		public string ConnectionStringName { get; set; }
	}
}
namespace DevExpress.DashboardCommon.Native {
	public class DataSourceComponentNameController {
		const string xmlComponentName = "ComponentName";
		readonly IDashboardDataSource dataSource;
		public DataSourceComponentNameController(IDashboardDataSource dataSource) {
			this.dataSource = dataSource;
		}
		public void SaveComponentNameToXml(XElement element) {
			XmlHelper.Save(element, xmlComponentName, dataSource.ComponentName);
		}
		public void LoadComponentNameFromXml(XElement element) {
			XmlHelper.Load<string>(element, xmlComponentName, x => dataSource.ComponentName = x);
		}
	}
	// <CalculatedFields><CalculatedField Name=".." Expression=".."/></CalculatedFields>, written only when there are fields.
	public class CalculatedFieldsController {
		readonly IDashboardDataSource dataSource;
		public CalculatedFieldsController(IDashboardDataSource dataSource) {
			this.dataSource = dataSource;
		}
		public void SaveToXml(XElement element) {
			if(dataSource.CalculatedFields.Count > 0)
				element.Add(new XElement("CalculatedFields", dataSource.CalculatedFields.Select(f => new XElement("CalculatedField", new XAttribute("Name", f.Name), new XAttribute("Expression", f.Expression)))));
		}
		public void LoadFromXml(XElement element) {
			XElement fields = element.Element("CalculatedFields");
			if(fields == null)
				return;
			dataSource.CalculatedFields.Clear();
			foreach(XElement field in fields.Elements("CalculatedField"))
				dataSource.CalculatedFields.Add(new CalculatedField { Name = (string)field.Attribute("Name"), Expression = (string)field.Attribute("Expression") });
		}
	}
}
namespace DevExpress.DataAccess.ConnectionParameters {
	public interface IConnectionPage { }
	public class CustomStringConnectionParameters {
		public CustomStringConnectionParameters() { }
		public CustomStringConnectionParameters(string connectionString) {
			ConnectionString = connectionString;
		}
		public string ConnectionString { get; set; }
	}
}
namespace DevExpress.DataAccess.Json {
	public abstract class JsonSourceBase {
		public abstract JsonSourceBase Clone();
	}
	public class CustomJsonSource : JsonSourceBase {
		public CustomJsonSource(string json) { Json = json; }
		public string Json { get; }
		public override JsonSourceBase Clone() { return new CustomJsonSource(Json); }
	}
	public class UriJsonSource : JsonSourceBase {
		public UriJsonSource(Uri uri) { Uri = uri; }
		public Uri Uri { get; }
		public ICredentials Credentials { get; set; }
		public override JsonSourceBase Clone() { return new UriJsonSource(Uri) { Credentials = Credentials }; }
		public bool HasSensitiveInfo() { return Credentials != null; }
	}
}
