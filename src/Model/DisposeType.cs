namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// The stages of <see cref="Disposable"/>, stored as an int so they can be swapped atomically.
    /// </summary>
    public enum DisposeType
    {
        Running,
        Disposing,
        Finished
    }
}
