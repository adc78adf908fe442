namespace PC.Citizens
{
    /// <summary>
    /// A building function whose citizens holder is a shelter for the homeless.
    /// </summary>
    public interface IPCBuildingFunctionModuleShelterCitizensHolderProvider
    {
    }
}
