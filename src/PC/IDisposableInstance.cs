namespace PC
{
    /// <summary>
    /// A run-time object that ends and is then forgotten.
    /// </summary>
    public interface IDisposableInstance
    {
    }
}
