/// <summary>
/// マップやレベルに関する処理を実行するコマンド
/// </summary>
public interface ICommandMap
{
    /// <summary>コマンドが実行可能か判定するメソッド</summary>
    bool CanExecute();

    /// <summary>
    /// A separate check from CanExecute. Which of the two must pass before Execute is left to
    /// callers.
    /// </summary>
    bool CanExecuteLevel();

    /// <summary>コマンドを実行するメソッド</summary>
    void Execute();
}
