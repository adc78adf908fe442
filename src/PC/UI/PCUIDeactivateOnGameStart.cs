/*
 * Hides its object when the game starts, either through an attached PCUIView's Hide or by
 * deactivating the object, and lets a caller force that hide later.
 */
using DG.Tweening;
using UnityEngine;

namespace PC.UI
{
    public class PCUIDeactivateOnGameStart : MonoBehaviour
    {
        private PCUIView View;
        
        [System.NonSerialized]
        private int OnEnableCounter;

        private void OnEnable()
        {
            OnEnableCounter++;
        }

        private void Start()
        {
            TryHide(false);
        }

        public void TryHide(bool force = false)
        {
            if (gameObject.GetComponent<PCUIView>() != null)
            {
                View = gameObject.GetComponent<PCUIView>();
                // Unforced calls leave alone a view that was already shown at least once.
                if (!force && View.WasShowAtLeastOnce)
                {
                    return;
                }

                View.Hide();
            }
            else
            {
                // Unforced, the object is deactivated only while it has been enabled just once.
                if (!force && OnEnableCounter > 1)
                {
                    return;
                }
                gameObject.SetActive(false);    
            }
        }
    }
}
