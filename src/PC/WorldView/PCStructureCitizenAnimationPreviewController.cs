/*
 * Declares a MonoBehaviour component type with no members of its own.
 */
using ModsToolkit;
using UnityEngine;

namespace PC.WorldView {
    public class PCStructureCitizenAnimationPreviewController : MonoBehaviour {
        
    }
}
