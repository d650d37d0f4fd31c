namespace VALNEVIK.Huxley.Library.Utilities.Interfaces
{
    /// <summary>
    /// The machine that the library is on.
    /// </summary>
    public interface IEnvironment
    {
        string MachineName { get; }
    }
}
