namespace Lanrotor.Protocol
{
    /// <summary>
    /// Identifies who holds a subscription; compared by reference.
    /// </summary>
    public interface ISubscriber
    {
    }
}
