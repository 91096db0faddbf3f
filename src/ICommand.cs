namespace Torrimex.Navsuite.CommandQueue
{
    /// <summary>
    /// A unit of work sent through the model server and run there.
    /// </summary>
    public interface ICommand
    {
        object Execute();
    }
}
