/*
 * View contract: Show takes a GdprError and an onCloseView callback.
 */
using System;

public interface IErrorView
{
    void Show(GdprError error, Action onCloseView);
}
