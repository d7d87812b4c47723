// Stand-in for the host platform's data access: it runs queries against MariaDB through MySqlConnector.
using System.Collections.ObjectModel;
using System.Data;
using Framework.Common.Factory;
using MySqlConnector;

namespace Framework.Common.DataAccess
{
    /// <summary>
    /// Gives the connection settings for each storage identifier.
    /// </summary>
    public interface IStorageConfiguration
    {
        string GetConnectionString(string storageIdentifier);

        int GetCommandTimeout(string storageIdentifier);

        bool IsConnectionStringDefined(string storageIdentifier);
    }

    /// <summary>
    /// Runs queries with the storage configuration it is given.
    /// </summary>
    public interface IConfigurableQueryExecutor
    {
        void SetStorageConfiguration(IStorageConfiguration storageConfiguration);

        DataTable GetDataTable(Query query);
    }

    /// <summary>
    /// A named parameter of a query.
    /// </summary>
    public class QueryParameter
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public static QueryParameter Create(string name, object value)
        {
            return new QueryParameter { Name = name, Value = value };
        }
    }

    /// <summary>
    /// A command for the storage that the identifier names: text, or else a stored procedure.
    /// </summary>
    public class Query
    {
        public string StorageIdentifier { get; set; }

        public string CommandText { get; set; }

        public bool IsTextQuery { get; set; }

        public Collection<QueryParameter> Parameters { get; } = new Collection<QueryParameter>();
    }

    /// <summary>
    /// Runs a query on a new MariaDB connection and returns its rows.
    /// </summary>
    [FactoryProductionTarget(typeof(IConfigurableQueryExecutor))]
    public class QueryExecutor : IConfigurableQueryExecutor
    {
        private IStorageConfiguration _storageConfiguration;

        public void SetStorageConfiguration(IStorageConfiguration storageConfiguration)
        {
            _storageConfiguration = storageConfiguration;
        }

        public DataTable GetDataTable(Query query)
        {
            using (var connection = new MySqlConnection(_storageConfiguration.GetConnectionString(query.StorageIdentifier)))
            using (var command = new MySqlCommand(query.CommandText, connection))
            using (var adapter = new MySqlDataAdapter(command))
            {
                command.CommandType = query.IsTextQuery ? CommandType.Text : CommandType.StoredProcedure;
                command.CommandTimeout = _storageConfiguration.GetCommandTimeout(query.StorageIdentifier);
                foreach (var parameter in query.Parameters)
                {
                    command.Parameters.AddWithValue(parameter.Name, parameter.Value);
                }

                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }
    }
}
