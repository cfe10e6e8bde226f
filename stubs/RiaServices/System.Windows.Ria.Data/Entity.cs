// Stand-in for the early RIA Services client's System.Windows.Ria.Data.Entity: change notification,
// DataAnnotations validation of a new value before it is written, and change tracking against the
// operations that the entity's set allows.
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Ria;

namespace System.Windows.Ria.Data
{
    public enum EntityState
    {
        Detached,
        Unmodified,
        Modified,
        New
    }

    public abstract class Entity : INotifyPropertyChanged
    {
        private readonly List<Action> _resetReferences = new List<Action>();
        private bool _isApplyingState;

        public event PropertyChangedEventHandler PropertyChanged;

        public EntityState EntityState { get; internal set; }

        /// <summary>The set that holds this entity; null while it is detached.</summary>
        internal EntitySet EntitySet { get; set; }

        /// <summary>The key that the set's identity map uses.</summary>
        public virtual object GetIdentity()
        {
            return null;
        }

        /// <summary>
        /// Checks the value against the property's validation attributes; throws ValidationException and
        /// leaves the entity as it was when the value is refused. Values from the server are not checked.
        /// </summary>
        protected void ValidateProperty(string propertyName, object value)
        {
            if (_isApplyingState)
            {
                return;
            }
            ValidationContext context = new ValidationContext(this, null, null);
            context.MemberName = propertyName;
            Validator.ValidateProperty(value, context);
        }

        /// <summary>
        /// Tracks a data member about to change: an unmodified entity of a set becomes Modified, if its
        /// set allows edits; otherwise this throws before anything changes.
        /// </summary>
        protected void RaiseDataMemberChanging(string propertyName)
        {
            if (_isApplyingState || EntitySet == null || EntityState != EntityState.Unmodified)
            {
                return;
            }
            EntitySet.CheckOperation(EntitySetOperations.Edit);
            EntityState = EntityState.Modified;
        }

        protected void RaiseDataMemberChanged(string propertyName)
        {
            foreach (Action reset in _resetReferences)
            {
                reset();
            }
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal void OnDataMemberChanged(Action resetReference)
        {
            _resetReferences.Add(resetReference);
        }

        /// <summary>Writes the data members of source (values from the server) into this entity.</summary>
        internal void ApplyState(Entity source)
        {
            _isApplyingState = true;
            try
            {
                foreach (PropertyInfo property in GetType().GetProperties())
                {
                    if (property.CanWrite && property.IsDefined(typeof(DataMemberAttribute), true))
                    {
                        property.SetValue(this, property.GetValue(source, null), null);
                    }
                }
            }
            finally
            {
                _isApplyingState = false;
            }
        }

        /// <summary>A detached copy of the entity's data members, as it arrives over the wire.</summary>
        internal static Entity Copy(Entity source)
        {
            Entity copy = (Entity)Activator.CreateInstance(source.GetType());
            copy.ApplyState(source);
            return copy;
        }
    }
}
