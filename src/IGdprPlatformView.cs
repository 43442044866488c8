/*
 * View contract with a parameterless Show and an OnGdprWindowAccept Action event.
 */
using System;

public interface IGdprPlatformView
{
    event Action OnGdprWindowAccept; 

    void Show();
}
