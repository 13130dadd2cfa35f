// Stands in for System.Data.OleDb with the Microsoft.Jet.OLEDB.4.0 provider, which the backup tool
// (001_IXLANO/src/Form1.cs) uses for ixlano.mdb: the Jet engine is not here and Mono's OleDb throws
// NotImplementedException. Only the members Form1 calls. The database named by Data Source is a
// text file; each executed stored query appends one line to it: the query name, then the parameter
// values by position (as Jet binds them), tab-separated.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace System.Data.OleDb
{
    internal class OleDbConnection
    {
        internal string dataSource;

        public string ConnectionString { get; set; }
        public ConnectionState State { get; private set; }

        public void Open()
        {
            // A relative Data Source is looked up in the current directory, as Jet does.
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            string path = Path.GetFullPath((string)builder["Data Source"]);
            if (!File.Exists(path))
                throw new FileNotFoundException("Could not find file '" + path + "'.", path);
            dataSource = path;
            State = ConnectionState.Open;
        }
    }

    internal class OleDbCommand
    {
        public CommandType CommandType { get; set; }
        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public void Prepare()
        {
            requireOpenConnection(nameof(Prepare));
        }

        public int ExecuteNonQuery()
        {
            requireOpenConnection(nameof(ExecuteNonQuery));
            var fields = new List<string> { CommandText };
            foreach (OleDbParameter p in Parameters.items)
                fields.Add(p.Value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                                                 : Convert.ToString(p.Value, CultureInfo.InvariantCulture));
            File.AppendAllText(Connection.dataSource, string.Join("\t", fields) + "\r\n");
            return 1;
        }

        void requireOpenConnection(string method)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException(method + " requires an open and available Connection. The connection's current state is closed.");
        }
    }

    internal class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> items = new List<OleDbParameter>();

        public OleDbParameter Add(string parameterName, OleDbType oleDbType)
        {
            var parameter = new OleDbParameter { ParameterName = parameterName, OleDbType = oleDbType };
            items.Add(parameter);
            return parameter;
        }

        // Names match without regard to case, as in the framework's collection.
        public OleDbParameter this[string parameterName] =>
            items.Find(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
    }

    internal class OleDbParameter
    {
        public string ParameterName { get; set; }
        public OleDbType OleDbType { get; set; }
        public byte Precision { get; set; }
        public byte Scale { get; set; }
        public object Value { get; set; }
    }
}
