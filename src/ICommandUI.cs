/// <summary>
/// Command shape pairing a bool CanExecute check with a parameterless Execute.
/// </summary>
public interface ICommandUI
{
    bool CanExecute();
    void Execute();
}
