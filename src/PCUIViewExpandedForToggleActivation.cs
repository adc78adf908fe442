/*
 * An expanded view that a toggle shows and hides. A background click hides it unless it is hidden
 * already, the pointer is over the view, or the pointer is over the assigned activation toggle.
 */
using System.Linq;
using PC.UI;
using UnityEngine;
using VM.UI;

public class PCUIViewExpandedForToggleActivation : PCUIViewExpanded
{
    [SerializeField] protected VMMultiGraphicToggle ActivationToggle;
    [SerializeField] protected System.Collections.Generic.List<VMMultiGraphicToggle> AdditionalActivationToggles;

    /// <summary>
    /// False for a null or empty list; otherwise true if any additional toggle reports hover.
    /// </summary>
    public bool AnyAdditionalActivationToggleHovered
    {
        get
        {
            if (!this.AdditionalActivationToggles.IsNullOrEmpty())
            {
                return AdditionalActivationToggles.Any(t => t.IsHover);
            }

            return false;
        }
    }

    protected override void OnBackgroundClickAction()
    {
        if (IsShown)
        {
            if (!IsHovered)
            {
                // With no activation toggle assigned, only hovering the view itself prevents
                // hiding.
                if (!this.ActivationToggle || !ActivationToggle.IsHover)
                {
                    this.Hide();
                }
            }
        }
    }

    public void ToggleShowHideView(bool active)
    {
        if (active)
        {
            this.Show();
        }
        else
        {
            this.Hide();
        }
    }

    /// <summary>
    /// Drops both toggle references before the base teardown runs.
    /// </summary>
    public override void Uninstall()
    {
        this.AdditionalActivationToggles = null;
        this.ActivationToggle = null;
        base.Uninstall();
    }
}
