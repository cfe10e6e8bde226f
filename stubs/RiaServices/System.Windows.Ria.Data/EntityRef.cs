// Stand-in for the early RIA Services client's System.Windows.Ria.Data.EntityRef<TEntity>: the entity that
// the owner's foreign key points to, found through the predicate in the owner's container, unless the
// owner's setter has set it.
using System.Linq;

namespace System.Windows.Ria.Data
{
    public sealed class EntityRef<TEntity> where TEntity : Entity
    {
        private readonly Entity _parent;
        private readonly Func<TEntity, bool> _entityPredicate;
        private TEntity _entity;
        private bool _isSet;

        public EntityRef(Entity parent, string memberName, Func<TEntity, bool> entityPredicate)
        {
            _parent = parent;
            _entityPredicate = entityPredicate;
            // A cleared reference stands only until the owner's keys change.
            parent.OnDataMemberChanged(delegate
                                       {
                                           if (_isSet && _entity == null)
                                           {
                                               _isSet = false;
                                           }
                                       });
        }

        public TEntity Entity
        {
            get
            {
                if (_isSet && (_entity == null || _entityPredicate(_entity)))
                {
                    return _entity;
                }
                if (_parent.EntitySet == null)
                {
                    return null;
                }
                return _parent.EntitySet.Container.GetEntitySet<TEntity>().FirstOrDefault(_entityPredicate);
            }
            set
            {
                _entity = value;
                _isSet = true;
            }
        }
    }
}
