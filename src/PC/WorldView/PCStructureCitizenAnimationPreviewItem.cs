/*
 * Declares a preview item class, a worker item deriving from it, and a moving worker item deriving
 * from that.
 */
using ModsToolkit;

namespace PC.WorldView {
    public class PCStructureCitizenAnimationPreviewItem{
        
    }
    public class PCStructureCitizenAnimationPreviewWorkerItem : PCStructureCitizenAnimationPreviewItem{
        
    }
    public class PCStructureCitizenAnimationPreviewMovingWorkerItem : PCStructureCitizenAnimationPreviewWorkerItem{
        
    }
}
