/// <summary>
/// Touch input contract with two parameterless actions, TextBox and InputButton.
/// </summary>
public interface ITouchInput
{
    void TextBox();
    void InputButton();
}
