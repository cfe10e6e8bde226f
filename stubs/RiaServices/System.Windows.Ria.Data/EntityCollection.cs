// Stand-in for the early RIA Services client's System.Windows.Ria.Data.EntityCollection<TEntity>: a live view
// of the entities of the matching set for which the predicate holds, plus those added to it. Add inserts
// first and then runs the attach action (the child's setter, which finds the entity already here and adds
// nothing twice); Remove takes it out first and then runs the detach action.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Ria.Data
{
    public sealed class EntityCollection<TEntity> : IEnumerable<TEntity> where TEntity : Entity
    {
        private readonly Entity _parent;
        private readonly Func<TEntity, bool> _entityPredicate;
        private readonly Action<TEntity> _attachAction;
        private readonly Action<TEntity> _detachAction;
        private readonly List<TEntity> _added = new List<TEntity>();

        public EntityCollection(Entity parent, string memberName, Func<TEntity, bool> entityPredicate, Action<TEntity> attachAction, Action<TEntity> detachAction)
        {
            _parent = parent;
            _entityPredicate = entityPredicate;
            _attachAction = attachAction;
            _detachAction = detachAction;
        }

        /// <summary>
        /// Adds the entity and fixes up its side; a new entity added to an attached parent joins its set,
        /// where the set's operations apply.
        /// </summary>
        public void Add(TEntity entity)
        {
            if (Holds(entity))
            {
                return;
            }
            if (_parent.EntitySet != null && entity.EntitySet == null)
            {
                _parent.EntitySet.Container.GetEntitySet<TEntity>().Add(entity);
            }
            _added.Add(entity);
            try
            {
                _attachAction(entity);
            }
            catch
            {
                _added.Remove(entity);
                throw;
            }
        }

        public void Remove(TEntity entity)
        {
            if (!_added.Remove(entity) && !InSet(entity))
            {
                return;
            }
            _detachAction(entity);
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            List<TEntity> items = new List<TEntity>();
            if (_parent.EntitySet != null)
            {
                items.AddRange(_parent.EntitySet.Container.GetEntitySet<TEntity>());
            }
            items.AddRange(_added.Where(e => !items.Contains(e)));
            return items.Where(_entityPredicate).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private bool Holds(TEntity entity)
        {
            return _added.Contains(entity) || InSet(entity);
        }

        private bool InSet(TEntity entity)
        {
            return _parent.EntitySet != null && entity.EntitySet != null
                && entity.EntitySet.Container == _parent.EntitySet.Container && _entityPredicate(entity);
        }
    }
}
