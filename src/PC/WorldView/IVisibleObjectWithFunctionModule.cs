namespace PC.WorldView
{
    /// <summary>
    /// A part of a building's look that follows one module of its function.
    /// </summary>
    public interface IVisibleObjectWithFunctionModule<T> where T : PCBuildingFunctionModuleAbstract
    {
    }
}
