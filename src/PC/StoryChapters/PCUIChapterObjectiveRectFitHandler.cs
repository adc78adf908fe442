/*
 * Sizes the objective panel background to fit its text in two steps. AdjustRectWidth, which
 * RectChanged also calls, stores the text's preferred width plus an offset.
 * ChangeRectAfterAdjustment later writes that stored value to the background layout element.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;
using DG.Tweening;
using VM;
using PC;
using Steamworks;

namespace PC.StoryChapters
{
    public class PCUIChapterObjectiveRectFitHandler : PCUIDOTweenCustomBase
    {
        /// <summary>
        /// This script sets the background rect of the Chapter Objective panel(Side panel)(background control) 
        /// </summary>
        [SerializeField] private float BackgroundWidthToSet = 350f; //default value
        [SerializeField] private float OffsetToAdd = 50f;

        [SerializeField] private LayoutElement StoryObjBg;
        [SerializeField] private TextMeshProUGUI ObjectiveTextMesh;

        public void RectChanged()
        {
            AdjustRectWidth();
        }

        public void AdjustRectWidth()
        {
            if (StoryObjBg != null)
            {
                var preferredWith = ObjectiveTextMesh.preferredWidth;
                // Example: text that prefers 300 units plus the default offset of 50 gives 350.
                BackgroundWidthToSet = (preferredWith + OffsetToAdd);
            }
        }

        public void ChangeRectAfterAdjustment()
        {
            StoryObjBg.preferredWidth = BackgroundWidthToSet;
        }
    }
}
