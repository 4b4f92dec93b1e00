/// <summary>
/// Abstract base giving each pending item the server id it is keyed by.
/// </summary>
public abstract class PendingItemBase
{
    protected PendingItemBase() { }

    public string ID { get; protected set; }
}
