/// <summary>
/// Abstract base that requires subclasses to implement Dispose and declares nothing else.
/// </summary>
public abstract class BasicMediator
{
    public abstract void Dispose();
}
