namespace Ember.Framing.S101
{
    /// <summary>
    /// The state a provider announces; one octet after command <see cref="Frame.ProviderState"/>.
    /// </summary>
    public enum ProviderState
    {
        Inactive = 0,
        Active = 1
    }
}
