/// <summary>
/// A request body of one value; PostCommand sends it as the field "value".
/// </summary>
public class iObject<T>
{
    public T value { get; private set; }

    public iObject(T value)
    {
        this.value = value;
    }
}
