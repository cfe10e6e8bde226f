// Stand-in for the early RIA Services client's System.Windows.Ria.DomainContext, EntityQuery<TEntity>,
// LoadOperation<TEntity>, SubmitOperation and its change set: loads merge the results into the entity sets
// by identity; submits send the added and modified entities and take back the server's values. Both
// complete through the dispatcher, as on Silverlight, so the host must pump it.
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows.Ria.Data;
using System.Windows.Ria.Services;
using System.Windows.Threading;

namespace System.Windows.Ria
{
    public abstract class DomainContext
    {
        private readonly DomainClient _domainClient;
        private EntityContainer _entityContainer;

        protected DomainContext(DomainClient domainClient)
        {
            if (domainClient == null)
            {
                throw new ArgumentNullException("domainClient");
            }
            _domainClient = domainClient;
        }

        protected EntityContainer EntityContainer
        {
            get
            {
                if (_entityContainer == null)
                {
                    _entityContainer = CreateEntityContainer();
                }
                return _entityContainer;
            }
        }

        protected abstract EntityContainer CreateEntityContainer();

        /// <summary>
        /// Checks the parameter values against the validation attributes of the named method's parameters.
        /// </summary>
        protected void ValidateMethod(string methodName, IDictionary<string, object> parameters)
        {
            MethodInfo method = GetType().GetMethod(methodName);
            if (method == null || parameters == null)
            {
                return;
            }
            foreach (ParameterInfo parameter in method.GetParameters())
            {
                ValidationContext context = new ValidationContext(this, null, null);
                context.MemberName = parameter.Name;
                Validator.ValidateValue(parameters[parameter.Name], context, parameter.GetCustomAttributes(typeof(ValidationAttribute), true).Cast<ValidationAttribute>());
            }
        }

        /// <summary>
        /// hasSideEffects and isComposable are ignored in this stub and never reach the query,
        /// unlike RIA Services, whose EntityQuery keeps them as HasSideEffects and IsComposable.
        /// </summary>
        protected EntityQuery<TEntity> CreateQuery<TEntity>(string queryName, IDictionary<string, object> parameters, bool hasSideEffects, bool isComposable) where TEntity : Entity
        {
            return new EntityQuery<TEntity>(queryName, parameters);
        }

        public LoadOperation<TEntity> Load<TEntity>(EntityQuery<TEntity> query, Action<LoadOperation<TEntity>> callback, object userState) where TEntity : Entity
        {
            LoadOperation<TEntity> operation = new LoadOperation<TEntity>(userState);
            _domainClient.BeginQuery(query, delegate(IAsyncResult asyncResult)
            {
                Dispatcher.Current.BeginInvoke(delegate
                {
                    QueryResult result = _domainClient.EndQuery(asyncResult);
                    foreach (Entity included in result.IncludedResults ?? Enumerable.Empty<Entity>())
                    {
                        EntityContainer.GetEntitySet(included.GetType()).Merge(included);
                    }
                    List<TEntity> entities = new List<TEntity>();
                    foreach (Entity root in result.Roots)
                    {
                        entities.Add((TEntity)EntityContainer.GetEntitySet(root.GetType()).Merge(root));
                    }
                    operation.Entities = entities;
                    if (callback != null)
                    {
                        callback(operation);
                    }
                });
            }, null);
            return operation;
        }

        public SubmitOperation SubmitChanges()
        {
            return SubmitChanges(null, null);
        }

        /// <summary>
        /// Sends every added and modified entity. Entities that fail their validation, or that the server
        /// refuses, come back in EntitiesInError; unless the callback marks the error handled, it is thrown.
        /// </summary>
        public SubmitOperation SubmitChanges(Action<SubmitOperation> callback, object userState)
        {
            List<ChangeSetEntry> entries = new List<ChangeSetEntry>();
            foreach (EntitySet set in EntityContainer.EntitySets)
            {
                foreach (Entity entity in set.Entities.Where(e => e.EntityState == EntityState.New || e.EntityState == EntityState.Modified))
                {
                    entries.Add(new ChangeSetEntry(entries.Count, entity, entity.EntityState == EntityState.New ? EntityOperationType.Insert : EntityOperationType.Update));
                }
            }
            // The change set carries only added and modified entities in this stub, unlike RIA
            // Services, whose EntityChangeSet also lists RemovedEntities and whose submit sends
            // deletions.
            SubmitOperation operation = new SubmitOperation(new EntityChangeSet(
                entries.Where(e => e.Operation == EntityOperationType.Insert).Select(e => e.Entity).ToList(),
                entries.Where(e => e.Operation == EntityOperationType.Update).Select(e => e.Entity).ToList()), userState);

            List<Entity> invalid = entries.Select(e => e.Entity)
                .Where(e => !Validator.TryValidateObject(e, new ValidationContext(e, null, null), new List<ValidationResult>(), true)).ToList();
            if (invalid.Count > 0)
            {
                Dispatcher.Current.BeginInvoke(delegate { Complete(operation, invalid, "Validation failed.", callback); });
                return operation;
            }
            _domainClient.BeginSubmit(entries, delegate(IAsyncResult asyncResult)
            {
                Dispatcher.Current.BeginInvoke(delegate
                {
                    List<Entity> inError = new List<Entity>();
                    List<string> errors = new List<string>();
                    foreach (ChangeSetEntry returned in _domainClient.EndSubmit(asyncResult))
                    {
                        Entity entity = entries[returned.Id].Entity;
                        if (returned.HasError)
                        {
                            inError.Add(entity);
                            errors.AddRange(returned.Errors);
                        }
                        else
                        {
                            entity.ApplyState(returned.Entity);
                            entity.EntityState = EntityState.Unmodified;
                        }
                    }
                    Complete(operation, inError, string.Join(" ", errors), callback);
                });
            }, null);
            return operation;
        }

        private static void Complete(SubmitOperation operation, List<Entity> inError, string message, Action<SubmitOperation> callback)
        {
            operation.EntitiesInError = inError;
            if (inError.Count > 0)
            {
                operation.Error = new InvalidOperationException("Submit operation failed. " + message);
            }
            if (callback != null)
            {
                callback(operation);
            }
            if (operation.Error != null && !operation.IsErrorHandled)
            {
                throw operation.Error;
            }
        }
    }

    public abstract class EntityQuery
    {
        internal EntityQuery(string queryName, IDictionary<string, object> parameters)
        {
            QueryName = queryName;
            Parameters = parameters;
        }

        internal string QueryName { get; private set; }
        internal IDictionary<string, object> Parameters { get; private set; }
    }

    public sealed class EntityQuery<TEntity> : EntityQuery where TEntity : Entity
    {
        internal EntityQuery(string queryName, IDictionary<string, object> parameters)
            : base(queryName, parameters)
        {
        }
    }

    public sealed class LoadOperation<TEntity> where TEntity : Entity
    {
        internal LoadOperation(object userState)
        {
            UserState = userState;
        }

        /// <summary>The query's own results, as held in the entity sets.</summary>
        public IEnumerable<TEntity> Entities { get; internal set; }
        public object UserState { get; private set; }
    }

    public sealed class SubmitOperation
    {
        internal SubmitOperation(EntityChangeSet changeSet, object userState)
        {
            ChangeSet = changeSet;
            UserState = userState;
        }

        public EntityChangeSet ChangeSet { get; private set; }
        public IEnumerable<Entity> EntitiesInError { get; internal set; }
        public Exception Error { get; internal set; }
        public bool IsErrorHandled { get; private set; }
        public object UserState { get; private set; }

        /// <summary>Keeps the error from being thrown once the callback returns.</summary>
        public void MarkErrorAsHandled()
        {
            IsErrorHandled = true;
        }
    }

    public sealed class EntityChangeSet
    {
        internal EntityChangeSet(IEnumerable<Entity> addedEntities, IEnumerable<Entity> modifiedEntities)
        {
            AddedEntities = addedEntities;
            ModifiedEntities = modifiedEntities;
        }

        public IEnumerable<Entity> AddedEntities { get; private set; }
        public IEnumerable<Entity> ModifiedEntities { get; private set; }
    }
}
