/// <summary>
/// UpdateView callbacks, plain or with a contravariant T argument.
/// </summary>
public interface IObserver
{
    void UpdateView();
}

public interface IObserver<in T> 
{
    void UpdateView(T type);
}
