// Stand-in for nopCommerce: the data layer (repositories over PostgreSQL with linq2db, migrations with FluentMigrator).
using System.Globalization;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Runner;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;
using Nop.Data.Migrations;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id);
        Task InsertAsync(TEntity entity, bool publishEvent = true);
        Task UpdateAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(TEntity entity, bool publishEvent = true);
        Task TruncateAsync(bool resetIdentity = false);
    }

    /// <summary>
    /// The connection of one scope to the shop's database
    /// </summary>
    public class NopDataConnection : DataConnection
    {
        private static MappingSchema _mappingSchema;

        public NopDataConnection(string connectionString)
            : base(new DataOptions().UsePostgreSQL(connectionString).UseMappingSchema(GetMappingSchema()))
        {
        }

        /// <summary>
        /// Creates the shop's database when it is not there, as nopCommerce's installation does
        /// </summary>
        public static void EnsureDatabaseExists(string connectionString)
        {
            var builder = new Npgsql.NpgsqlConnectionStringBuilder(connectionString);
            var database = builder.Database;
            builder.Database = "postgres";
            using var connection = new Npgsql.NpgsqlConnection(builder.ConnectionString);
            connection.Open();
            using var exists = new Npgsql.NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @name", connection);
            exists.Parameters.AddWithValue("name", database);
            if (exists.ExecuteScalar() == null)
                new Npgsql.NpgsqlCommand($"CREATE DATABASE \"{database}\"", connection).ExecuteNonQuery();
        }

        private static MappingSchema GetMappingSchema()
        {
            if (_mappingSchema != null)
                return _mappingSchema;

            var schema = new MappingSchema();
            var builder = new FluentMappingBuilder(schema);
            var map = typeof(NopDataConnection).GetMethod(nameof(MapEntity), BindingFlags.NonPublic | BindingFlags.Static);
            foreach (var type in TypeFinder.FindClassesOfType(typeof(BaseEntity)))
                map.MakeGenericMethod(type).Invoke(null, new object[] { builder });
            builder.Build();
            return _mappingSchema = schema;
        }

        private static void MapEntity<TEntity>(FluentMappingBuilder builder) where TEntity : BaseEntity
        {
            var entity = builder.Entity<TEntity>().HasTableName(NameCompatibilityManager.GetTableName(typeof(TEntity)));
            foreach (var property in typeof(TEntity).GetProperties())
                entity.HasAttribute(property, new ColumnAttribute(NameCompatibilityManager.GetColumnName(typeof(TEntity), property.Name))
                {
                    IsPrimaryKey = property.Name == nameof(BaseEntity.Id),
                    IsIdentity = property.Name == nameof(BaseEntity.Id)
                });
        }
    }

    /// <summary>
    /// Entity repository
    /// </summary>
    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly NopDataConnection _dataConnection;

        public EntityRepository(NopDataConnection dataConnection)
        {
            _dataConnection = dataConnection;
        }

        public virtual IQueryable<TEntity> Table => _dataConnection.GetTable<TEntity>();

        public virtual async Task<TEntity> GetByIdAsync(int? id)
        {
            if (!id.HasValue || id == 0)
                return null;

            return await Table.FirstOrDefaultAsync(entity => entity.Id == id.Value);
        }

        /// <summary>
        /// publishEvent is ignored and no entity-inserted event is published. nopCommerce's
        /// repository publishes one when the flag is true.
        /// </summary>
        public virtual async Task InsertAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            entity.Id = await _dataConnection.InsertWithInt32IdentityAsync(entity);
        }

        /// <summary>
        /// No entity-updated event is published here either, whatever publishEvent says.
        /// </summary>
        public virtual async Task UpdateAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            await _dataConnection.UpdateAsync(entity);
        }

        /// <summary>
        /// This always removes the row and publishes no event. nopCommerce marks soft-deletable
        /// entities as deleted and updates them instead.
        /// </summary>
        public virtual async Task DeleteAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            await _dataConnection.DeleteAsync(entity);
        }

        public virtual async Task TruncateAsync(bool resetIdentity = false)
        {
            await _dataConnection.GetTable<TEntity>().TruncateAsync(resetIdentity);
        }
    }

    public static class AsyncIQueryableExtensions
    {
        /// <summary>
        /// Loads one page of a query, with the total count
        /// </summary>
        public static async Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize, bool getOnlyTotalCount = false)
        {
            // A null source is not checked here; nopCommerce returns an empty page for it.
            pageSize = Math.Max(pageSize, 1);
            var count = await source.CountAsync();
            var data = new List<T>();
            if (!getOnlyTotalCount)
                data.AddRange(await source.Skip(pageIndex * pageSize).Take(pageSize).ToListAsync());

            return new PagedList<T>(data, pageIndex, pageSize, count);
        }
    }
}

namespace Nop.Data.Mapping
{
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    /// <summary>
    /// Table and column names from the name compatibility classes found by type
    /// </summary>
    public static class NameCompatibilityManager
    {
        private static readonly Lazy<INameCompatibility[]> _compatibilities = new(() =>
            TypeFinder.FindClassesOfType(typeof(INameCompatibility)).Select(t => (INameCompatibility)Activator.CreateInstance(t)).ToArray());

        public static string GetTableName(Type type)
        {
            return _compatibilities.Value.Select(c => c.TableNames.GetValueOrDefault(type)).FirstOrDefault(n => n != null) ?? type.Name;
        }

        public static string GetColumnName(Type type, string propertyName)
        {
            return _compatibilities.Value.Select(c => c.ColumnName.GetValueOrDefault((type, propertyName))).FirstOrDefault(n => n != null) ?? propertyName;
        }
    }
}

namespace Nop.Data.Mapping.Builders
{
    public interface IEntityBuilder
    {
        void MapEntity(CreateTableExpressionBuilder table);
    }

    /// <summary>
    /// Maps the columns of an entity that need more than their type
    /// </summary>
    public abstract class NopEntityBuilder<TEntity> : IEntityBuilder where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        /// <summary>
        /// Creates the table of an entity: Id, the entity builder's columns, then every remaining property by its type
        /// </summary>
        public static void TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
        {
            var type = typeof(TEntity);
            var table = (CreateTableExpressionBuilder)expressionRoot.Table(NameCompatibilityManager.GetTableName(type));
            table.WithColumn(NameCompatibilityManager.GetColumnName(type, nameof(BaseEntity.Id))).AsInt32().PrimaryKey().Identity();

            var builderType = TypeFinder.FindClassesOfType(typeof(NopEntityBuilder<TEntity>)).FirstOrDefault();
            if (builderType != null)
                ((IEntityBuilder)Activator.CreateInstance(builderType)).MapEntity(table);

            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var name = NameCompatibilityManager.GetColumnName(type, property.Name);
                if (table.Expression.Columns.Any(c => c.Name == name))
                    continue;

                var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var column = table.WithColumn(name);
                ICreateTableColumnOptionOrWithColumnSyntax typed = propertyType switch
                {
                    _ when propertyType == typeof(int) || propertyType.IsEnum => column.AsInt32(),
                    _ when propertyType == typeof(bool) => column.AsBoolean(),
                    _ when propertyType == typeof(DateTime) => column.AsDateTime2(),
                    _ when propertyType == typeof(decimal) => column.AsDecimal(18, 4),
                    _ when propertyType == typeof(Guid) => column.AsGuid(),
                    _ => column.AsString(int.MaxValue)
                };
                if (propertyType == typeof(string) || propertyType != property.PropertyType)
                    typed.Nullable();
                else
                    typed.NotNullable();
            }
        }
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter,
        Installation,
        Update
    }

    public class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks, description)
        {
            TargetMigrationProcess = targetMigrationProcess;
        }

        public MigrationProcessType TargetMigrationProcess { get; }
    }

    /// <summary>
    /// Runs the installation migrations of an assembly up or down
    /// </summary>
    public class MigrationManager
    {
        private readonly IServiceProvider _serviceProvider;

        public MigrationManager(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        private IEnumerable<IMigration> GetMigrations(Assembly assembly)
        {
            return assembly.GetTypes()
                .Where(t => t.GetCustomAttribute<NopMigrationAttribute>()?.TargetMigrationProcess == MigrationProcessType.Installation)
                .OrderBy(t => t.GetCustomAttribute<NopMigrationAttribute>().Version)
                .Select(t => (IMigration)ActivatorUtilities.CreateInstance(_serviceProvider, t));
        }

        public virtual void ApplyUpMigrations(Assembly assembly)
        {
            using var scope = _serviceProvider.CreateScope();
            var runner = scope.ServiceProvider.GetRequiredService<IMigrationRunner>();
            // Every Installation migration of the assembly runs on each call, with nothing checked
            // or recorded in the version table. nopCommerce's manager skips versions that are
            // already applied and records each one it runs.
            foreach (var migration in GetMigrations(assembly))
                runner.Up(migration);
        }

        public virtual void ApplyDownMigrations(Assembly assembly)
        {
            using var scope = _serviceProvider.CreateScope();
            var runner = scope.ServiceProvider.GetRequiredService<IMigrationRunner>();
            foreach (var migration in GetMigrations(assembly).Reverse())
                runner.Down(migration);
        }
    }

    /// <summary>
    /// The host's own tables
    /// </summary>
    [NopMigration("2020/01/01 00:00:00:0000000", "Host base schema", MigrationProcessType.Installation)]
    public class HostSchemaMigration : Migration
    {
        public override void Up()
        {
            foreach (var type in typeof(HostSchemaMigration).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseEntity))))
            {
                if (Schema.Table(NameCompatibilityManager.GetTableName(type)).Exists())
                    continue;
                typeof(Nop.Data.Extensions.FluentMigratorExtensions).GetMethod("TableFor").MakeGenericMethod(type).Invoke(null, new object[] { Create });
            }
        }

        public override void Down()
        {
        }
    }
}
