/*
 * Turns a repository subscription into a Task that completes once every requested object has been
 * reported in a processed state. Load resets the shared fields and subscribes. OnNext removes each
 * processed id from the pending set and keeps objects that pass the filter. The task completes
 * when the set empties or the source completes, and faults on OnError.
 */
using Ascon.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valvofen.Client.Base.Loaders
{
    public class DataObjectLoader : IObserver<IDataObject>
    {
        /// <summary>
        /// Default filter keeps every processed object.
        /// </summary>
        private static readonly Func<IDataObject, bool> _defaultFilter = dataObject => true;
        /// <summary>
        /// By default an object counts only once its State is Loaded. Notifications in other states
        /// are ignored, and the object's id stays pending.
        /// </summary>
        private static readonly Func<IDataObject, bool> _defaultProcessed = dataObject => dataObject.State == DataState.Loaded;

        private readonly IObjectsRepository _repository;
        /// <summary>
        /// These fields belong to the current Load call, and each Load replaces all of them, so one
        /// instance serves one load at a time.
        /// </summary>
        private HashSet<Guid> _subscriptionIds;
        private IDisposable _subscription;
        private TaskCompletionSource<IReadOnlyList<IDataObject>> _result;
        private List<IDataObject> _dataObjects;
        private Func<IDataObject, bool> _filter;
        private Func<IDataObject, bool> _isProcessed;

        public DataObjectLoader(IObjectsRepository repository)
        {
            _repository = repository;
        }

        public Task<IReadOnlyList<IDataObject>> Load(Guid id)
        {
            return Load(new[] { id });
        }

        public Task<IReadOnlyList<IDataObject>> Load(Guid id, Func<IDataObject, bool> filter)
        {
            return Load(new[] { id }, filter);
        }

        public Task<IReadOnlyList<IDataObject>> Load(Guid id, Func<IDataObject, bool> filter, Func<IDataObject, bool> isProcessed)
        {
            return Load(new[] { id }, filter, isProcessed);
        }

        public Task<IReadOnlyList<IDataObject>> Load(IEnumerable<Guid> ids)
        {
            return Load(ids, null, null);
        }

        public Task<IReadOnlyList<IDataObject>> Load(IEnumerable<Guid> ids, Func<IDataObject, bool> filter)
        {
            return Load(ids, filter, null);
        }

        public Task<IReadOnlyList<IDataObject>> Load(IEnumerable<Guid> ids, Func<IDataObject, bool> filter, Func<IDataObject, bool> isProcessed)
        {
            _filter = filter ?? _defaultFilter;
            _isProcessed = isProcessed ?? _defaultProcessed;
            // The HashSet drops duplicate ids, so loading [a, a, b] waits for two objects, not
            // three.
            _subscriptionIds = new HashSet<Guid>(ids);
            _result = new TaskCompletionSource<IReadOnlyList<IDataObject>>();
            _dataObjects = new List<IDataObject>();
            
            // With no ids there is nothing to wait for, so the task completes at once with an
            // empty list and no subscription is made.
            if (_subscriptionIds.Count > 0)
            {
                _subscription = _repository.SubscribeObjects(_subscriptionIds).Subscribe(this);
            }
            else
            {
                _result.TrySetResult(_dataObjects);
            }
            
            return _result.Task;
        }

        public void OnNext(IDataObject value)
        {
            if (!_isProcessed(value))
            {
                return;
            }

            // Removing an id that was not requested, or was already removed, is a no-op.
            _subscriptionIds.Remove(value.Id);

            // The filter only decides inclusion; a processed object that fails it still counts as
            // received. For example, with ids {a, b} and a filter rejecting a, the result holds
            // only b once both arrive Loaded.
            if (_filter(value))
            {
                _dataObjects.Add(value);
            }
            
            if (_subscriptionIds.Count == 0)
            {
                // _subscription may not be assigned yet if the last object arrives while Subscribe
                // is still running, hence the null-conditional. TrySetResult leaves any earlier
                // result in place.
                _subscription?.Dispose();
                _result.TrySetResult(_dataObjects);
            }
        }

        public void OnError(Exception error)
        {
            // Faults the returned task; SetException throws InvalidOperationException if the task
            // has already completed.
            _result.SetException(error);
        }

        public void OnCompleted()
        {
            // When the source ends early, the task completes with the objects gathered so far, so
            // ids never reported as processed are simply absent.
            _subscription?.Dispose();
            _result.TrySetResult(_dataObjects);
        }
    }
}
