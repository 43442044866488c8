/*
 * CanExecute is false for a null callback, and Execute calls it without checking, so check
 * CanExecute first.
 */
using System;

// Simple UI command wrapper around a callback.
public class SimpleActionClickCommand : ICommandUI
{
    private readonly Action _callback;

    public SimpleActionClickCommand(Action callback)
    {
        _callback = callback;
    }

    public bool CanExecute()
    {
        return _callback != null;
    }

    public void Execute()
    {
        _callback.Invoke();
    }
}
