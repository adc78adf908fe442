/*
 * Shows the workforce slots for one skill of a building. Setup unbinds callbacks from any earlier
 * binding and stores the building and view. It then binds the skill slots, shows the skill icon
 * and tooltip, builds the base slot grid, fills in assigned citizens and subscribes to assignment
 * changes; OnClearCallbacks undoes that subscription. Slot locking and unlocking from the base are
 * forwarded to the skill slots. TryFillWithWorkers fills slots only when there is no skill or an
 * idle cluster citizen has it.
 */
using PC;
using PC.Citizens;
using PC.UI;
using UnityEngine;
using UnityEngine.UI;
using VM;

public class PCUIWorkforceCitizenSkillRowView : PCUIBuildingCitizenHolderView
{
    [SerializeField] private Image SkillImage;
    [SerializeField] private GameObject SkillIcon;
    [SerializeField] private VMFixedTooltip SkillIconTooltip;
    [SerializeField] public PCCitizenSkill Skill { get; private set; }

    PCUIWorkforceView WorkforceView;
    PCBuildingInstance BuildingInstance;
    [SerializeField] private PCCitizenWorkforceSkillSlots SkillSlots;

    public void Setup(PCBuildingInstance buildingInstance, PCUIWorkforceView workforceView, PCCitizenWorkforceSkillSlots skillSlots, bool interactable = true, bool showSkillIcon = true)
    {
        // Runs first so that a reused row removes its handler from the previously bound skill
        // slots before the field is replaced.
        ClearCallbacks();

        this.BuildingInstance = buildingInstance;
        this.WorkforceView = workforceView;
        // With no skill slots, the row is hidden; the building and view references are already
        // updated and no subscription is made.
        if (skillSlots == null)
        {
            this.gameObject.SetActive(false);
            return;
        }

        this.SkillSlots = skillSlots;
        this.Skill = SkillSlots.Skill;

        SkillIcon.SetActive(showSkillIcon);
        // The grid uses one column fewer when the skill icon is shown: 4 instead of 5.
        this.Grid.constraintCount = showSkillIcon ? 4 : 5;

        if (SkillImage)
        {
            // The tooltip is set up even when Skill is null; only the image is hidden in that
            // case.
            SkillIconTooltip.Content<PCUIWorkforceSkillTooltipContent>().Setup(Skill, BuildingInstance);
            if (Skill != null)
            {
                SkillImage.enabled = true;
                SkillImage.sprite = Skill.Asset.GetIcon;
            }
            else
            {
                SkillImage.enabled = false;
                SkillImage.sprite = null;
            }
        }
        // Base setup with the slot capacity and the current assigned count; the remaining
        // arguments are passed as null and an empty string.
        Setup(SkillSlots.MaxSlotsCount, SkillSlots.AssignedCitizens.Count, null, "", interactable);
        SetCitizens(SkillSlots.AssignedCitizens, buildingInstance, Skill);
        SetupWorkforceTooltips();

        // Paired with OnClearCallbacks, which removes this handler when callbacks are cleared.
        this.SkillSlots.EventCitizenAssignmentChanged += OnOpenedSlotsCountChanged;
        this.EventClearCallbacks += OnClearCallbacks;
    }

    public override bool CanShowLockedSlotIconForNonInteractableSlot()
    {
        return true;
    }

    private void SetupWorkforceTooltips()
    {
        foreach (var slot in Slots)
        {
            slot.SetupWorkforceProfessionTooltip( WorkforceView.WorkforceTypeView);
        }
    }


    private void OnClearCallbacks()
    {
        if (this.SkillSlots != null)
        {
            this.SkillSlots.EventCitizenAssignmentChanged -= OnOpenedSlotsCountChanged;
        }
    }

    /// <summary>
    /// Reads citizens from the bound SkillSlots but takes the skill from the event argument.
    /// </summary>
    private void OnOpenedSlotsCountChanged(PCCitizenWorkforceSkillSlots skillSlots)
    {
        SetCitizens(SkillSlots.AssignedCitizens, BuildingInstance, skillSlots.Skill);
    }

    protected override void OnSlotsLocked(int count, bool locked)
    {
        if (locked)
        {
            // Closing and opening are delegated so the skill slots keep their own count.
            this.SkillSlots.CloseSlots(count);
        }
        else
        {
            this.SkillSlots.OpenSlots(count);
        }
    }

    public void TryFillWithWorkers()
    {
        //fill with anybody
        if (Skill == null)
        {
            this.FillWithWorkers();
            return;
        }

        //check if we have required skill to fill
        bool anyIdleCitizenWithSkill = false;
        // Stops at the first idle citizen whose tribe has the skill; if none has it, nothing is
        // filled.
        foreach (PCCitizen idleCitizen in this.BuildingInstance.ClusterInfo.Cluster.ClusterCitizenManager.IdleCitizens)
        {
            if (idleCitizen.Tribe.TribeSkills.HasSkill(Skill))
            {
                anyIdleCitizenWithSkill = true;
                break;
            }
        }

        if (anyIdleCitizenWithSkill)
        {
            this.FillWithWorkers();
        }
    }

    /// <summary>
    /// The skill slots decide how many of the requested slots can actually be opened.
    /// </summary>
    protected override int GetPossibleSlotsCountToUnlock(int maxCount)
    {
        return SkillSlots.GetPossibleSlotsCountToOpen(maxCount);
    }

    /// <summary>
    /// A citizen counts as on place when at the workplace and as incoming while travelling there.
    /// </summary>
    protected override bool IsOnPlace(PCCitizen citizen)
    {
        return citizen.IsInWorkplace();
    }

    protected override bool IsIncoming(PCCitizen citizen)
    {
        return citizen.IsGoingToWorkplace();
    }

    public void TurnOnSlotsEvents()
    {
        this.Slots.ForEach(this.TurnOnEvents);
    }

    public void TurnOffSlotsEvents()
    {
        this.Slots.ForEach(this.TurnOffEvents);
    }
}
