// Stand-in for the early RIA Services client's System.Windows.Ria.Services.DomainClient, WebDomainClient<TContract>,
// QueryResult, ChangeSetEntry and DomainServiceFault. There is no network here: a service implementing the
// contract registers itself for its address, and WebDomainClient calls its Begin<Op>/End<Op> methods, passing
// entities as copies of their data members both ways, as they would travel over the wire.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Ria.Data;

namespace System.Windows.Ria.Services
{
    public abstract class DomainClient
    {
        internal abstract IAsyncResult BeginQuery(EntityQuery query, AsyncCallback callback, object userState);
        internal abstract QueryResult EndQuery(IAsyncResult asyncResult);
        internal abstract IAsyncResult BeginSubmit(IEnumerable<ChangeSetEntry> changeSet, AsyncCallback callback, object userState);
        internal abstract IEnumerable<ChangeSetEntry> EndSubmit(IAsyncResult asyncResult);
    }

    public class WebDomainClient<TContract> : DomainClient where TContract : class
    {
        private static readonly Dictionary<string, TContract> _services = new Dictionary<string, TContract>();
        private readonly Uri _serviceUri;

        public WebDomainClient(Uri serviceUri)
        {
            _serviceUri = serviceUri;
        }

        /// <summary>
        /// The stand-in's own member: makes service the one that answers calls to serviceUri (as given,
        /// relative or absolute).
        /// </summary>
        public static void RegisterService(Uri serviceUri, TContract service)
        {
            lock (_services)
            {
                _services[serviceUri.OriginalString] = service;
            }
        }

        internal override IAsyncResult BeginQuery(EntityQuery query, AsyncCallback callback, object userState)
        {
            MethodInfo begin = typeof(TContract).GetMethod("Begin" + query.QueryName);
            ParameterInfo[] parameters = begin.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length - 2; i++)
            {
                args[i] = query.Parameters[parameters[i].Name];
            }
            return Begin(query.QueryName, args, callback);
        }

        internal override QueryResult EndQuery(IAsyncResult asyncResult)
        {
            QueryResult result = (QueryResult)End(asyncResult);
            QueryResult<Entity> copy = new QueryResult<Entity>();
            copy.RootResults = result.Roots.Select(Entity.Copy).ToList();
            copy.IncludedResults = (result.IncludedResults ?? Enumerable.Empty<Entity>()).Select(Entity.Copy).ToList();
            return copy;
        }

        internal override IAsyncResult BeginSubmit(IEnumerable<ChangeSetEntry> changeSet, AsyncCallback callback, object userState)
        {
            List<ChangeSetEntry> sent = changeSet.Select(e => new ChangeSetEntry(e.Id, Entity.Copy(e.Entity), e.Operation)).ToList();
            return Begin("SubmitChanges", new object[] { sent, null, null }, callback);
        }

        internal override IEnumerable<ChangeSetEntry> EndSubmit(IAsyncResult asyncResult)
        {
            IEnumerable<ChangeSetEntry> returned = (IEnumerable<ChangeSetEntry>)End(asyncResult);
            return returned.Select(e => new ChangeSetEntry(e.Id, Entity.Copy(e.Entity), e.Operation) { Errors = e.Errors }).ToList();
        }

        private IAsyncResult Begin(string operation, object[] args, AsyncCallback callback)
        {
            args[args.Length - 2] = callback;
            args[args.Length - 1] = operation;
            return (IAsyncResult)Invoke("Begin" + operation, args);
        }

        private object End(IAsyncResult asyncResult)
        {
            return Invoke("End" + (string)asyncResult.AsyncState, new object[] { asyncResult });
        }

        private object Invoke(string methodName, object[] args)
        {
            TContract service;
            lock (_services)
            {
                if (!_services.TryGetValue(_serviceUri.OriginalString, out service))
                {
                    throw new InvalidOperationException("No service answers at " + _serviceUri + ".");
                }
            }
            return typeof(TContract).GetMethod(methodName).Invoke(service, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    /// <summary>What a query operation returns: its own results and the associated entities it includes.</summary>
    public abstract class QueryResult
    {
        public IEnumerable<Entity> IncludedResults { get; set; }

        internal abstract IEnumerable<Entity> Roots { get; }
    }

    public class QueryResult<T> : QueryResult
    {
        public IEnumerable<T> RootResults { get; set; }

        internal override IEnumerable<Entity> Roots
        {
            get { return RootResults == null ? Enumerable.Empty<Entity>() : RootResults.Cast<Entity>(); }
        }
    }

    public enum EntityOperationType
    {
        Insert,
        Update
    }

    /// <summary>One entity of a submit, with what to do with it; the server fills Errors to refuse it.</summary>
    public class ChangeSetEntry
    {
        public ChangeSetEntry(int id, Entity entity, EntityOperationType operation)
        {
            Id = id;
            Entity = entity;
            Operation = operation;
        }

        public int Id { get; private set; }
        public Entity Entity { get; set; }
        public EntityOperationType Operation { get; private set; }
        public IEnumerable<string> Errors { get; set; }

        public bool HasError
        {
            get { return Errors != null && Errors.Any(); }
        }
    }

    /// <summary>The fault that the contract's operations declare.</summary>
    public class DomainServiceFault
    {
        public string ErrorMessage { get; set; }
    }
}
