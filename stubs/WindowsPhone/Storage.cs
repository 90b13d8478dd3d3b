// Stand-in for the phone's isolated storage settings and LINQ to SQL over its SQL CE files: both are
// kept as JSON files in the app's storage folder, so the app, its agent and a restart see the same.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using WindowsPhone;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageSettings
    {
        static IsolatedStorageSettings current;
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        IsolatedStorageSettings(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            // A stored number reads back as a double, and anything that is neither a string nor a
            // number reads back as a bool. The phone's settings keep each value's own type.
            foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
            {
                JsonElement value = pair.Value;
                values[pair.Key] = value.ValueKind == JsonValueKind.String ? value.GetString()
                    : value.ValueKind == JsonValueKind.Number ? (object)value.GetDouble()
                    : value.ValueKind == JsonValueKind.True;
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                string path = Path.Combine(PhoneDevice.StorageFolder, "ApplicationSettings.json");
                if (current == null || current.path != path)
                    current = new IsolatedStorageSettings(path);
                return current;
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            return values.TryGetValue(key, out value);
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }
}

namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
    }
}

namespace System.Data.Linq
{
    public class DuplicateKeyException : InvalidOperationException
    {
        public DuplicateKeyException() : base("A row with this primary key is already stored.")
        {
        }
    }

    internal interface ITable
    {
        void Load(JsonObject database);
        void Submit(JsonObject database);
    }

    /// <summary>
    /// Maps "isostore:/X" to the file X in the storage folder and fills the context's Table fields.
    /// </summary>
    public class DataContext : IDisposable
    {
        readonly string file;
        readonly List<ITable> tables = new List<ITable>();

        public DataContext(string fileOrConnection)
        {
            file = Path.Combine(PhoneDevice.StorageFolder, fileOrConnection.Replace("isostore:/", string.Empty));
            JsonObject database = Read();
            foreach (FieldInfo field in GetType().GetFields().Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Table<>)))
            {
                var table = (ITable)Activator.CreateInstance(field.FieldType, true);
                table.Load(database);
                field.SetValue(this, table);
                tables.Add(table);
            }
        }

        public bool DatabaseExists()
        {
            return File.Exists(file);
        }

        public void CreateDatabase()
        {
            if (DatabaseExists())
                throw new IOException("The database already exists.");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "{}");
        }

        /// <summary>
        /// Applies the pending inserts and deletes to the rows as the file holds them now; nothing is
        /// written when an insert's primary key is already in use.
        /// </summary>
        public void SubmitChanges()
        {
            JsonObject database = Read();
            // Only inserts and deletes are written. Unlike LINQ to SQL, changes made to the
            // properties of rows already loaded are not tracked or saved.
            foreach (ITable table in tables)
                table.Submit(database);
            File.WriteAllText(file, database.ToJsonString());
            foreach (ITable table in tables)
                table.Load(database);
        }

        public void Dispose()
        {
        }

        JsonObject Read()
        {
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();
        }
    }

    public sealed class Table<TEntity> : IQueryable<TEntity>, ITable where TEntity : class
    {
        readonly List<TEntity> rows = new List<TEntity>();
        readonly List<TEntity> inserts = new List<TEntity>();
        readonly List<TEntity> deletes = new List<TEntity>();
        readonly IQueryable<TEntity> query;
        readonly PropertyInfo key = typeof(TEntity).GetProperties().First(p => p.GetCustomAttribute<Mapping.ColumnAttribute>()?.IsPrimaryKey == true);
        readonly string name = typeof(TEntity).Name;

        Table()
        {
            // Queries run in memory over the loaded rows with LINQ to Objects, not as SQL against
            // a database file.
            query = rows.AsQueryable();
        }

        public Type ElementType
        {
            get { return query.ElementType; }
        }

        public Expression Expression
        {
            get { return query.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return query.Provider; }
        }

        public void InsertOnSubmit(TEntity entity)
        {
            inserts.Add(entity);
        }

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            deletes.AddRange(entities.Cast<TEntity>());
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return query.GetEnumerator();
        }

        Collections.IEnumerator Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ITable.Load(JsonObject database)
        {
            rows.Clear();
            rows.AddRange(Stored(database));
        }

        void ITable.Submit(JsonObject database)
        {
            List<TEntity> stored = Stored(database);
            stored.RemoveAll(row => deletes.Any(d => SameKey(d, row)));
            foreach (TEntity entity in inserts)
            {
                if (stored.Any(row => SameKey(entity, row)))
                    throw new DuplicateKeyException();
                stored.Add(entity);
            }
            database[name] = JsonSerializer.SerializeToNode(stored);
            inserts.Clear();
            deletes.Clear();
        }

        List<TEntity> Stored(JsonObject database)
        {
            return database[name]?.Deserialize<List<TEntity>>() ?? new List<TEntity>();
        }

        bool SameKey(TEntity a, TEntity b)
        {
            return Equals(key.GetValue(a), key.GetValue(b));
        }
    }
}
