// Stand-in for the host platform's SDK (data source part): the base class the plug-in derives
// from, the exception it throws and the object type it reports. The host itself is not here.
using Intelledox.Model;
using System;
using System.Data;

namespace Intelledox.Datasource
{
    public abstract class DatasourceProvider
    {
        public abstract bool CanInsert { get; }

        public abstract bool CanUpdate { get; }

        public abstract DataTable GetData(string connectionString, string query, Guid objectType, DataFilter criteria, string username, string password, bool windowsAuthentication);

        public abstract IDataReader GetDataReader(string connectionString, string query, Guid objectType, DataFilter criteria, string username, string password, bool windowsAuthentication);

        public abstract DataTable GetSchema(string connectionString, string query, Guid objectType, DataFilter criteria, string username, string password, bool windowsAuthentication);

        public abstract DataTable GetAvailableKeyFields(string connectionString, string query, Guid objectType, DataFilter criteria, string username, string password, bool windowsAuthentication);

        public abstract bool Update(string connectionString, string query, Guid objectType, DataFilter criteria, DataTable data, string username, string password, bool windowsAuthentication);

        public abstract ObjectType[] ObjectTypes();

        public abstract bool TestConnection(string connectionString, string userName, string password, bool windowsAuthentication);

        public abstract string[] ObjectList(string connectionString, Guid objectType, string username, string password, bool windowsAuthentication, string prefixText);

        /// <summary>
        /// The host's event log; the stand-in writes the message to standard error.
        /// </summary>
        public static void LogEvent(string message, int level)
        {
            Console.Error.WriteLine(message);
        }
    }

    public class IntelledoxDatasourceException : Exception
    {
        public IntelledoxDatasourceException(string message) : base(message)
        {
        }

        public IntelledoxDatasourceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ObjectType
    {
        public ObjectType(Guid id, string name, bool option1, bool option2)
        {
            Id = id;
            Name = name;
            Option1 = option1;
            Option2 = option2;
        }

        public Guid Id { get; }

        public string Name { get; }

        public bool Option1 { get; }

        public bool Option2 { get; }
    }
}
