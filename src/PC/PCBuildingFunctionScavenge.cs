namespace PC
{
    /// <summary>
    /// A function scavenging a derelict or a resource table it stands on.
    /// </summary>
    public class PCBuildingFunctionScavenge : PCBuildingFunctionWithWorkforces
    {
    }
}
