// Stand-in for the early RIA Services client's System.Windows.Ria.EntitySet, EntitySet<TEntity>,
// EntitySetOperations and EntityContainer: the client-side cache of one entity type, with the operations
// that the client may perform on it, and the container that holds one set per type.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ria.Data;

namespace System.Windows.Ria
{
    [Flags]
    public enum EntitySetOperations
    {
        None = 0,
        Add = 1,
        Edit = 2
    }

    public abstract class EntitySet
    {
        private readonly List<Entity> _entities = new List<Entity>();

        internal EntitySet(EntityContainer container, Type entityType, EntitySetOperations supportedOperations)
        {
            Container = container;
            EntityType = entityType;
            SupportedOperations = supportedOperations;
        }

        internal EntityContainer Container { get; private set; }
        internal Type EntityType { get; private set; }
        internal EntitySetOperations SupportedOperations { get; private set; }

        internal List<Entity> Entities
        {
            get { return _entities; }
        }

        internal void CheckOperation(EntitySetOperations operation)
        {
            if ((SupportedOperations & operation) == 0)
            {
                throw new InvalidOperationException(string.Format("The EntitySet of type '{0}' does not support the '{1}' operation.", EntityType.Name, operation));
            }
        }

        /// <summary>Adds a new entity, to be inserted by the next submit.</summary>
        internal void AddNew(Entity entity)
        {
            CheckOperation(EntitySetOperations.Add);
            if (entity.EntitySet != null)
            {
                throw new InvalidOperationException("The entity is already attached to an EntitySet.");
            }
            entity.EntitySet = this;
            entity.EntityState = EntityState.New;
            _entities.Add(entity);
        }

        /// <summary>
        /// Takes in an entity that came from the server: the cached entity of the same identity stays
        /// (and is returned); an entity not yet cached is attached unmodified.
        /// </summary>
        internal Entity Merge(Entity loaded)
        {
            object identity = loaded.GetIdentity();
            Entity cached = _entities.FirstOrDefault(e => e.EntityState != EntityState.New && Equals(e.GetIdentity(), identity));
            if (cached != null)
            {
                return cached;
            }
            loaded.EntitySet = this;
            loaded.EntityState = EntityState.Unmodified;
            _entities.Add(loaded);
            return loaded;
        }
    }

    public sealed class EntitySet<TEntity> : EntitySet, IEnumerable<TEntity> where TEntity : Entity
    {
        internal EntitySet(EntityContainer container, EntitySetOperations supportedOperations)
            : base(container, typeof(TEntity), supportedOperations)
        {
        }

        /// <summary>Adds a new entity; throws if the set does not allow adds.</summary>
        public void Add(TEntity entity)
        {
            AddNew(entity);
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return Entities.Cast<TEntity>().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class EntityContainer
    {
        private readonly Dictionary<Type, EntitySet> _entitySets = new Dictionary<Type, EntitySet>();

        protected void CreateEntitySet<TEntity>(EntitySetOperations supportedOperations) where TEntity : Entity
        {
            _entitySets.Add(typeof(TEntity), new EntitySet<TEntity>(this, supportedOperations));
        }

        public EntitySet<TEntity> GetEntitySet<TEntity>() where TEntity : Entity
        {
            return (EntitySet<TEntity>)GetEntitySet(typeof(TEntity));
        }

        internal EntitySet GetEntitySet(Type entityType)
        {
            EntitySet set;
            if (!_entitySets.TryGetValue(entityType, out set))
            {
                throw new InvalidOperationException(string.Format("The container has no EntitySet of type '{0}'.", entityType.Name));
            }
            return set;
        }

        internal IEnumerable<EntitySet> EntitySets
        {
            get { return _entitySets.Values; }
        }
    }
}
