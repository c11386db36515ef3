using System.Collections.Concurrent;
using DraleDex.CoreChecker.Helpers.Model;
using NLog;

namespace DraleDex.CoreChecker.Helpers;

/// <summary>
///     Manages text field elements with fixed capacity, removing oldest elements when capacity is exceeded
/// </summary>
internal class TextFieldManager
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly ConcurrentDictionary<string, TextFieldWrapper> _elements;
    private readonly ConcurrentQueue<string> _orderQueue;
    private readonly System.Threading.Lock _lock;
    private int _capacity;

    public TextFieldManager(int capacity)
    {
        _capacity = capacity;
        _elements = new ConcurrentDictionary<string, TextFieldWrapper>();
        _orderQueue = new ConcurrentQueue<string>();
        _lock = new System.Threading.Lock();
    }

    /// <summary>
    ///     Checks if an element with the specified ID exists
    /// </summary>
    /// <param name="id">The element ID to check for</param>
    /// <returns>True if the element exists, false otherwise</returns>
    public bool Has(string id)
    {
        return _elements.ContainsKey(id);
    }

    /// <summary>
    ///     Adds a new element or updates an existing one
    /// </summary>
    /// <param name="id">The element ID</param>
    /// <param name="element">The element value</param>
    public void Add(string id, TextFieldWrapper element)
    {
        // Update existing element without changing its order in the queue
        if (!_elements.TryAdd(id, element)) //key exists
        {
            _elements[id] = element; // update content
            return;
        }

        using (_lock.EnterScope())
        {
            _orderQueue.Enqueue(id);
            if (_elements.Count <= _capacity)
            {
                return;
            }

            if (_orderQueue.TryDequeue(out var oldestKey))
            {
                _elements.TryRemove(oldestKey, out _);
            }
        }
    }

    /// <summary>
    ///     Gets an element by its ID
    /// </summary>
    /// <param name="id">The element ID</param>
    /// <returns>The element if found, null otherwise</returns>
    public TextFieldWrapper? Get(string id)
    {
        if (!_elements.TryGetValue(id, out var element))
        {
            Logger.Debug($@"TextField for id [{id}] was not found");
        }

        return element;
    }

    /// <summary>
    ///     Removes an element by its ID
    /// </summary>
    /// <param name="id">The element ID to remove</param>
    /// <returns>True if the element was removed, false if not found</returns>
    public bool Remove(string id)
    {
        if (!_elements.TryRemove(id, out _))
        {
            return false;
        }

        using (_lock.EnterScope())
        {
            // Remove from order queue as well
            var newQueue = _orderQueue.Where(key => !key.Equals(id)).ToList();
            _orderQueue.Clear();
            foreach (var key in newQueue)
            {
                _orderQueue.Enqueue(key);
            }
        }

        return true;
    }

    public int Count => _elements.Count;

    public void Reset()
    {
        using (_lock.EnterScope())
        {
            _elements.Clear();
            _orderQueue.Clear();
        }
    }
}
