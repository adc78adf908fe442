using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of what the building details panel or a toolbar button is about: a structure,
    /// building, building instance or road, with the construction materials still needed.
    /// </summary>
    public class PCStructureViewModel : MVVMGenericDefaultViewModel<IStructureDetailsProvider>
    {
        public IStructureDetailsProvider StructureDetailsProvider => Model;

        public PCBuilding Building => Model?.ProvideBuilding;

        public PCStructureInstance StructureInstance => Model?.ProvideStructureInstance;

        /// <summary>
        /// The translated name of the structure's archetype, else of the building or road.
        /// </summary>
        [MVVMBiding] public string Name => ((StructureInstance ? StructureInstance.GetBuildableArchetype() : null) ?? (IBuildableArchetype)Building ?? Model?.ProvideRoad)?.GetNameKey().GetTranslationFromId();

        /// <summary>
        /// Whether the structure is being built or demounted: its content is a construction or
        /// deconstruction command.
        /// </summary>
        public bool IsDuringConstructionOrDeconstruction
        {
            get
            {
                var content = StructureInstance ? StructureInstance.GetStructureContent() : null;
                return content is PCConstructionCommand || content is PCDeconstructionCommand;
            }
        }

        public PCResourceSet CurrentConstructionMaterialNeeds { get; set; }

        /// <summary>
        /// Asks the panel to open the expedition set-up when it is shown next.
        /// </summary>
        public bool StartExpeditionSetupOnShow { get; set; }

        /// <summary>
        /// Reads the same structure again after it changed.
        /// </summary>
        public void RefreshModelView()
        {
            Set();
        }
    }
}
