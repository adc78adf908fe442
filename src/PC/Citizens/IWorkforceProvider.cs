using PC.Logistics;

namespace PC.Citizens
{
    /// <summary>
    /// What a workforce works for (a building, a construction...): where its workers go.
    /// </summary>
    public interface IWorkforceProvider
    {
        PCLogisticPoint LogisticPoint { get; }
    }
}
