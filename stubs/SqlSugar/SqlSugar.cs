// Stand-in for the SqlSugar ORM, which no package registry here serves. Only the members that
// QUANONEX.Scanner.Database and its example call, written from those callers and done for real on
// Microsoft.Data.Sqlite (the system's libsqlite3) and Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    /// <summary>
    /// Only Sqlite is defined here, whereas SqlSugar's own DbType lists many database kinds.
    /// </summary>
    public enum DbType { Sqlite }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
    }

    public class SugarParameter
    {
        public SugarParameter(string name, object value) { ParameterName = name; Value = value; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        public SugarTable(string tableName) { TableName = tableName; }
        public string TableName { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
    }

    public class AopProvider
    {
        public Action<string, SugarParameter[]> OnLogExecuting { get; set; }
    }

    public class UtilitiesProvider
    {
        public string SerializeObject(object value) => Newtonsoft.Json.JsonConvert.SerializeObject(value);
    }

    public class SqlSugarClient : IDisposable
    {
        static SqlSugarClient() { SQLitePCL.Batteries_V2.Init(); }

        readonly SqliteConnection connection;

        public SqlSugarClient(ConnectionConfig config)
        {
            CurrentConnectionConfig = config;
            // Under Mono with MONO_IOMAP the code's backslash paths name files with '/'; SQLite
            // opens paths itself, so it is handed the mapped form.
            string conStr = Environment.GetEnvironmentVariable("MONO_IOMAP") != null ? config.ConnectionString.Replace('\\', '/') : config.ConnectionString;
            connection = new SqliteConnection(conStr);
            Ado = new AdoProvider(this);
        }

        public ConnectionConfig CurrentConnectionConfig { get; }
        public AopProvider Aop { get; } = new AopProvider();
        public UtilitiesProvider Utilities { get; } = new UtilitiesProvider();
        public AdoProvider Ado { get; }

        public InsertableProvider<T> Insertable<T>(T entity) where T : class, new() => new InsertableProvider<T>(this, entity);

        public QueryableProvider<T> Queryable<T>() where T : class, new() => new QueryableProvider<T>(this);

        internal TResult Run<TResult>(string sql, SugarParameter[] pars, Func<SqliteCommand, TResult> run)
        {
            Aop.OnLogExecuting?.Invoke(sql, pars);
            if (connection.State != System.Data.ConnectionState.Open) connection.Open();
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (var p in pars) command.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
                    return run(command);
                }
            }
            finally
            {
                if (CurrentConnectionConfig.IsAutoCloseConnection) connection.Close();
            }
        }

        internal static string TableName(Type type) => type.GetCustomAttribute<SugarTable>()?.TableName ?? type.Name;

        internal static PropertyInfo[] Columns(Type type) => type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        public void Dispose() => connection.Dispose();
    }

    public class AdoProvider
    {
        readonly SqlSugarClient client;
        internal AdoProvider(SqlSugarClient client) { this.client = client; }

        public int ExecuteCommand(string sql, params SugarParameter[] parameters) => client.Run(sql, parameters, c => c.ExecuteNonQuery());
    }

    public class InsertableProvider<T> where T : class, new()
    {
        readonly SqlSugarClient client;
        readonly T entity;
        internal InsertableProvider(SqlSugarClient client, T entity) { this.client = client; this.entity = entity; }

        /// <summary>Inserts the entity without its identity column and returns the id assigned.</summary>
        public int ExecuteReturnIdentity()
        {
            var columns = SqlSugarClient.Columns(typeof(T)).Where(p => p.GetCustomAttribute<SugarColumn>()?.IsIdentity != true).ToList();
            string sql = $"INSERT INTO {SqlSugarClient.TableName(typeof(T))} ({string.Join(",", columns.Select(c => c.Name))}) VALUES ({string.Join(",", columns.Select(c => "@" + c.Name))});SELECT last_insert_rowid();";
            var pars = columns.Select(c => new SugarParameter("@" + c.Name, c.GetValue(entity))).ToArray();
            int id = Convert.ToInt32(client.Run(sql, pars, c => c.ExecuteScalar()));
            // Writing the new id into the entity's identity property goes beyond real SqlSugar,
            // whose ExecuteReturnIdentity only returns the id and leaves the entity as it was;
            // SqlSugar fills the entity in only through ExecuteCommandIdentityIntoEntity.
            var identity = SqlSugarClient.Columns(typeof(T)).FirstOrDefault(p => p.GetCustomAttribute<SugarColumn>()?.IsIdentity == true);
            identity?.SetValue(entity, id);
            return id;
        }
    }

    public class QueryableProvider<T> where T : class, new()
    {
        readonly SqlSugarClient client;
        internal QueryableProvider(SqlSugarClient client) { this.client = client; }

        public List<T> ToList()
        {
            var columns = SqlSugarClient.Columns(typeof(T));
            string sql = $"SELECT {string.Join(",", columns.Select(c => c.Name))} FROM {SqlSugarClient.TableName(typeof(T))}";
            return client.Run(sql, new SugarParameter[0], c =>
            {
                var list = new List<T>();
                using (var reader = c.ExecuteReader())
                    while (reader.Read())
                    {
                        var item = new T();
                        for (int i = 0; i < columns.Length; i++)
                        {
                            if (reader.IsDBNull(i)) continue;
                            Type type = Nullable.GetUnderlyingType(columns[i].PropertyType) ?? columns[i].PropertyType;
                            object value = type == typeof(DateTime) ? reader.GetDateTime(i) : Convert.ChangeType(reader.GetValue(i), type);
                            columns[i].SetValue(item, value);
                        }
                        list.Add(item);
                    }
                return list;
            });
        }
    }
}
