namespace PC
{
    /// <summary>
    /// A building sending expeditions out: one slot, whose party of the mode's workforce size
    /// travels for the mode's production points in ticks and brings back the mode's resources.
    /// </summary>
    public class PCBuildingFunctionExpedition : PCBuildingFunctionAbstract
    {
        public PCBuildingFunctionModuleExpeditionHandler ExpeditionHandler { get; private set; }

        protected override void Setup()
        {
            ExpeditionHandler = AddModule<PCBuildingFunctionModuleExpeditionHandler>();
            ExpeditionHandler.ExpeditionSlots.Add(PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot.Create(this));
        }
    }
}
