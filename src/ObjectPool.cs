using System;
using System.Collections.Generic;

/// <summary>
/// Keeps released objects for reuse. The pool starts with initialCount objects, refills itself to
/// minCount free objects after each Retrieve, and keeps at most maxCount free ones; a release past
/// that is dropped. Retrieve never fails: with none free, it makes a new one.
/// </summary>
public class ObjectPool<T> where T : class
{
    private readonly Func<T> _factory;
    private readonly int _minCount;
    private readonly int _maxCount;
    private readonly Stack<T> _free = new Stack<T>();

    public ObjectPool(Func<T> factory, int initialCount, int minCount, int maxCount)
    {
        _factory = factory;
        _minCount = minCount;
        _maxCount = maxCount;

        for (int i = 0; i < initialCount; ++i)
        {
            _free.Push(factory());
        }
    }

    public T Retrieve()
    {
        T item = _free.Count > 0 ? _free.Pop() : _factory();

        while (_free.Count < _minCount)
        {
            _free.Push(_factory());
        }

        return item;
    }

    public void Release(T item)
    {
        if (_free.Count < _maxCount)
        {
            _free.Push(item);
        }
    }
}
