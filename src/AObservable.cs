/*
 * Two observer lists: the plain one calls UpdateView with no argument, the generic one passes a
 * value. Calling UpdateObservers notifies every registered entry in the order added and skips null
 * entries. Adding does not check for duplicates, so an observer added twice is notified twice.
 * Remove takes out only the first matching entry.
 */
using System.Collections.Generic;

public abstract class AObservable
{
    private List<IObserver> _observers = new List<IObserver>();

    /// <summary>
    /// Protected, so only a subclass can trigger notification here; the generic version below is
    /// public.
    /// </summary>
    protected virtual void UpdateObservers()
    {
        _observers.ForEach(observer =>
        {
            if (observer != null)
            {
                observer.UpdateView();
            }
        });
    }

    public void AddObserver(IObserver observer)
    {
        _observers.Add(observer);
    }

    public void RemoveObserver(IObserver observer)
    {
        _observers.Remove(observer);
    }

    public bool ContainsObserver(IObserver observer)
    {
        return _observers.Contains(observer);
    }
}

public abstract class AObservable<T>
{
    private List<IObserver<T>> _observers = new List<IObserver<T>>();

    /// <summary>
    /// Every non-null observer receives the same value, in the order added.
    /// </summary>
    public virtual void UpdateObservers(T value)
    {
        _observers.ForEach(observer =>
        {
            if (observer != null)
            {
                observer.UpdateView(value);
            }
        });
    }

    public void AddObserver(IObserver<T> observer)
    {
        _observers.Add(observer);
    }

    public void RemoveObserver(IObserver<T> observer)
    {
        _observers.Remove(observer);
    }

    public bool ContainsObserver(IObserver<T> observer)
    {
        return _observers.Contains(observer);
    }
}
