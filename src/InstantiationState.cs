namespace Torrimex.Navsuite.SingletonManagement
{
    /// <summary>
    /// Stage of a singleton's life as recorded in the SingletonRegistry.
    /// </summary>
    public enum InstantiationState
    {
        Instantiating,
        Instantiated,
        Freed
    }
}
