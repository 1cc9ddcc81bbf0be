// Stand-in for Telerik OpenAccess ORM's OpenAccessContext, which is not served. It keeps the
// unit of work the product relies on (one object per row, Add and Delete held until SaveChanges,
// only the changed columns written) and hands every query and statement on to linq2db over
// MySqlConnector. Entities are the classes mapped with linq2db's [Table] attribute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Interceptors;
using LinqToDB.Mapping;

namespace Telerik.OpenAccess
{
    public class OpenAccessContext : IDisposable
    {
        private readonly string _connectionString;
        private DataConnection _connection;
        private readonly Dictionary<Tuple<Type, object>, Tracked> _identity = new Dictionary<Tuple<Type, object>, Tracked>();
        private readonly List<object> _added = new List<object>();
        private readonly List<object> _deleted = new List<object>();

        private class Tracked
        {
            public object Entity;
            public object[] Original;
        }

        public OpenAccessContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        private DataConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    _connection = new DataConnection(new DataOptions().UseConnectionString(ProviderName.MySql, _connectionString));
                    _connection.AddInterceptor(new IdentityInterceptor(this));
                }
                return _connection;
            }
        }

        /// <summary>The queryable set of one entity type; enumerating it reads all rows at once.</summary>
        protected IQueryable<T> GetAll<T>() where T : class
        {
            return new BufferedQuery<T>(Connection.GetTable<T>());
        }

        public void Add(object entity)
        {
            var key = Key(entity);
            if (key.Value is Guid && (Guid)key.Value == Guid.Empty)
                Descriptor(entity).Columns.First(c => c.IsPrimaryKey).MemberAccessor.SetValue(entity, Guid.NewGuid());
            _added.Add(entity);
        }

        public void Delete(object entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (!_added.Remove(entity))
                _deleted.Add(entity);
        }

        public void Delete(IEnumerable entities)
        {
            foreach (var entity in entities.Cast<object>().ToList())
                Delete(entity);
        }

        public void SaveChanges()
        {
            var db = Connection;
            var dirty = _identity.Values.Where(t => !_deleted.Contains(t.Entity) && Changed(t).Any()).ToList();
            using (var transaction = db.BeginTransaction())
            {
                foreach (var entity in _added)
                {
                    var columns = Descriptor(entity).Columns;
                    db.Execute("INSERT INTO `" + Descriptor(entity).Name.Name + "` (" +
                               string.Join(", ", columns.Select(c => "`" + c.ColumnName + "`")) + ") VALUES (" +
                               string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")",
                        columns.Select((c, i) => Parameter("p" + i, c.MemberAccessor.GetValue(entity))).ToArray());
                }
                foreach (var tracked in dirty)
                {
                    var changed = Changed(tracked).ToList();
                    var key = Key(tracked.Entity);
                    db.Execute("UPDATE `" + Descriptor(tracked.Entity).Name.Name + "` SET " +
                               string.Join(", ", changed.Select((c, i) => "`" + c.ColumnName + "` = @p" + i)) +
                               " WHERE `" + key.Key + "` = @key",
                        changed.Select((c, i) => Parameter("p" + i, c.MemberAccessor.GetValue(tracked.Entity)))
                            .Concat(new[] { Parameter("key", key.Value) }).ToArray());
                }
                foreach (var entity in _deleted)
                {
                    var key = Key(entity);
                    db.Execute("DELETE FROM `" + Descriptor(entity).Name.Name + "` WHERE `" + key.Key + "` = @key",
                        Parameter("key", key.Value));
                }
                transaction.Commit();
            }
            foreach (var entity in _added)
                Attach(entity);
            foreach (var tracked in dirty)
                tracked.Original = Values(tracked.Entity);
            foreach (var entity in _deleted)
                _identity.Remove(IdentityKey(entity));
            _added.Clear();
            _deleted.Clear();
        }

        /// <summary>Drops the Add and Delete calls not yet saved and puts changed objects back to the values read.</summary>
        public void ClearChanges()
        {
            _added.Clear();
            _deleted.Clear();
            foreach (var tracked in _identity.Values)
            {
                var columns = Descriptor(tracked.Entity).Columns;
                for (var i = 0; i < columns.Count; i++)
                    columns[i].MemberAccessor.SetValue(tracked.Entity, tracked.Original[i]);
            }
        }

        public void Dispose()
        {
            if (_connection != null)
                _connection.Dispose();
            _connection = null;
        }

        /// <summary>
        /// Every entity a query reads passes here: a row already read returns the first object,
        /// which takes the row's values unless it holds unsaved changes.
        /// </summary>
        private object Attach(object entity)
        {
            if (!IsEntity(entity.GetType()))
                return entity;
            Tracked tracked;
            if (_identity.TryGetValue(IdentityKey(entity), out tracked))
            {
                if (!Changed(tracked).Any())
                {
                    foreach (var column in Descriptor(entity).Columns)
                        column.MemberAccessor.SetValue(tracked.Entity, column.MemberAccessor.GetValue(entity));
                    tracked.Original = Values(tracked.Entity);
                }
                return tracked.Entity;
            }
            _identity[IdentityKey(entity)] = new Tracked { Entity = entity, Original = Values(entity) };
            return entity;
        }

        private static bool IsEntity(Type type)
        {
            return type.GetCustomAttributes(typeof(TableAttribute), true).Length > 0;
        }

        private EntityDescriptor Descriptor(object entity)
        {
            if (!IsEntity(entity.GetType()))
                throw new ArgumentException(entity.GetType().Name + " is not an entity of the model");
            return Connection.MappingSchema.GetEntityDescriptor(entity.GetType());
        }

        private KeyValuePair<string, object> Key(object entity)
        {
            // Only the first primary-key column is used, so an entity with a composite key is
            // tracked, updated and deleted by that column alone here, while OpenAccess keys it by
            // all its key columns.
            var key = Descriptor(entity).Columns.First(c => c.IsPrimaryKey);
            return new KeyValuePair<string, object>(key.ColumnName, key.MemberAccessor.GetValue(entity));
        }

        private Tuple<Type, object> IdentityKey(object entity)
        {
            return Tuple.Create(entity.GetType(), Key(entity).Value);
        }

        private object[] Values(object entity)
        {
            return Descriptor(entity).Columns.Select(c => c.MemberAccessor.GetValue(entity)).ToArray();
        }

        private IEnumerable<ColumnDescriptor> Changed(Tracked tracked)
        {
            var columns = Descriptor(tracked.Entity).Columns;
            return columns.Where((c, i) => !Equals(c.MemberAccessor.GetValue(tracked.Entity), tracked.Original[i]));
        }

        private static DataParameter Parameter(string name, object value)
        {
            return new DataParameter(name, value is Guid ? value.ToString() : value);
        }

        private class IdentityInterceptor : IEntityServiceInterceptor
        {
            private readonly OpenAccessContext _context;

            public IdentityInterceptor(OpenAccessContext context)
            {
                _context = context;
            }

            public object EntityCreated(EntityCreatedEventData eventData, object entity)
            {
                return _context.Attach(entity);
            }
        }

        /// <summary>
        /// MariaDB keeps one open reader per connection, so a set is read whole when it is
        /// enumerated; a query nested in a loop over another then finds the connection free.
        /// </summary>
        private class BufferedQuery<T> : IOrderedQueryable<T>, IQueryProvider
        {
            private readonly IQueryable<T> _inner;

            public BufferedQuery(IQueryable<T> inner)
            {
                _inner = inner;
            }

            public Type ElementType { get { return typeof(T); } }
            public Expression Expression { get { return _inner.Expression; } }
            public IQueryProvider Provider { get { return this; } }

            public IEnumerator<T> GetEnumerator()
            {
                return _inner.ToList().GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public IQueryable CreateQuery(Expression expression)
            {
                var query = _inner.Provider.CreateQuery(expression);
                return (IQueryable)Activator.CreateInstance(typeof(BufferedQuery<>).MakeGenericType(query.ElementType), query);
            }

            public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
            {
                return new BufferedQuery<TElement>(_inner.Provider.CreateQuery<TElement>(expression));
            }

            public object Execute(Expression expression)
            {
                return _inner.Provider.Execute(expression);
            }

            public TResult Execute<TResult>(Expression expression)
            {
                return _inner.Provider.Execute<TResult>(expression);
            }
        }
    }
}
