// 替身：代替 SqlSugar ORM（本机 NuGet 没有），只有本程序调用的成员。
// Updateable(entity).ExecuteCommand() 经 Microsoft.Data.Sqlite 执行带参数的 UPDATE。
using Microsoft.Data.Sqlite;
using System.Reflection;

namespace SqlSugar
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsIgnore { get; set; }
        public bool IsNullable { get; set; }
        public string? ColumnName { get; set; }
    }

    public enum DbType
    {
        Sqlite
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; } = string.Empty;
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
    }

    public class SqlSugarClient
    {
        private readonly ConnectionConfig config;
        public SqlSugarClient(ConnectionConfig config)
        {
            this.config = config;
        }

        public Updateable<T> Updateable<T>(T entity) where T : class
        {
            return new Updateable<T>(config, entity);
        }
    }

    /// <summary>
    /// 按主键更新一行：表名为类名，列名取 ColumnName，否则取属性名，IsIgnore 的属性不写。
    /// </summary>
    public class Updateable<T> where T : class
    {
        private readonly ConnectionConfig config;
        private readonly T entity;
        internal Updateable(ConnectionConfig config, T entity)
        {
            this.config = config;
            this.entity = entity;
        }

        public int ExecuteCommand()
        {
            var columns = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite)
                .Select(p => (Property: p, Column: p.GetCustomAttribute<SugarColumn>()))
                .Where(c => c.Column?.IsIgnore != true)
                .Select(c => (c.Property, Name: c.Column?.ColumnName ?? c.Property.Name, Key: c.Column?.IsPrimaryKey == true))
                .ToList();
            var key = columns.Single(c => c.Key);
            // This stub opens its own SqliteConnection on every call and never reads DbType or
            // IsAutoCloseConnection, whereas SqlSugar chooses its database provider from DbType.
            using var connection = new SqliteConnection(config.ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = $"UPDATE \"{typeof(T).Name}\" SET "
                + string.Join(", ", columns.Where(c => !c.Key).Select(c => $"\"{c.Name}\" = @{c.Name}"))
                + $" WHERE \"{key.Name}\" = @{key.Name}";
            foreach (var c in columns)
                command.Parameters.AddWithValue("@" + c.Name, c.Property.GetValue(entity) ?? DBNull.Value);
            return command.ExecuteNonQuery();
        }
    }
}
