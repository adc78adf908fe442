/*
 * Cycles through fast-forward levels on each click and shows the graphic for the current level.
 * Click first applies the stored index to the time manager, then advances it, wrapping past the
 * maximum back to zero. This means each click applies the index that was stored before the click.
 * SetRegularTimeScale resets the index and shows the plain graphic. SetTimeScaleWithoutNotify only
 * mirrors an index in the graphics and never calls the time manager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    public class PCUIFastForwardButton : MonoBehaviour
    {
        #region Injects

        [Inject] private PCTimeManager TimeManager;

        #endregion

        #region Inspector Fields

        [Space]
        [SerializeField] private Image NoFastForwardGraphic;
        [Space]
        [SerializeField] private List<Image> FastForwardGraphics = new List<Image>();
        [Space]
        [SerializeField] private int _ClickIndexMaximum = 2;

        #endregion

        #region Private Fields

        /// <summary>
        /// Index that the next Click applies. It doubles as the position in FastForwardGraphics of
        /// the graphic to show.
        /// </summary>
        private int ClickIndex;

        #endregion

        #region Public & Protected Properties

        public int ClickIndexMaximum => _ClickIndexMaximum;

        #endregion

        #region Public Methods

        public void Click()
        {
            SetTimeScale();
            // Increment runs after SetTimeScale, so the value applied is the pre-increment one.
            // After a reset to 0, the first click applies 0 and leaves 1 stored.
            Increment();
        }

        public void SetRegularTimeScale()
        {
            ClickIndex = 0;
            NoFastForwardGraphic.gameObject.SetActive(true);
            FastForwardGraphics.ForEach(graphic => graphic.gameObject.SetActive(false));
        }        
        
        public void SetTimeScale()
        {
            TimeManager.SetFastForward(ClickIndex, true);
            NoFastForwardGraphic.gameObject.SetActive(false);
            for (int index = 0; index < FastForwardGraphics.Count; index++)
            {
                // Exactly one graphic is shown when ClickIndex is inside the list. If it is
                // outside, no graphic is shown, and the plain graphic stays hidden as well.
                FastForwardGraphics[index].gameObject.SetActive(index == ClickIndex);
            }
        }
        
        public void SetTimeScaleWithoutNotify(int index)
        {
            // Indices above the maximum are lowered to it, so 5 with a maximum of 2 becomes 2.
            if (index > _ClickIndexMaximum)
                index = _ClickIndexMaximum;
            ClickIndex = index;
            NoFastForwardGraphic.gameObject.SetActive(false);
            for (int i = 0; i < FastForwardGraphics.Count; i++)
            {
                FastForwardGraphics[i].gameObject.SetActive(i == ClickIndex);
            }
        }
        
        public void SetMaximalTimeScale()
        {
            ClickIndex = _ClickIndexMaximum;
            SetTimeScale();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// With a maximum of 2, the stored index goes 0→1→2→0.
        /// </summary>
        private void Increment()
        {
            ClickIndex++;
            if(ClickIndex > _ClickIndexMaximum) {
                ClickIndex = 0;
            }
        }

        #endregion
    }
}
