using System;
using System.Collections.Generic;
using PC.ContentLock;

/// <summary>
/// An onboarding sequence's data: the key the game triggers it by, and what it holds back while it runs.
/// </summary>
[Serializable]
public class PCDataOnboardingSequenceTuple
{
    /// <summary>
    /// The moments of the game that can start a sequence.
    /// </summary>
    public enum EStartingIDKey
    {
        InfoTechTree,
        Institute_Panel,
        Institute_1_info_bubble,
        SiteClearance_disaster_agrarian,
        firstFacilityShown,
        newBuildingUnderConstruction,
        SocialHallDerelict,
        HELP_EXPLORE,
        IntroFinished
    }

    public string ID;
    public EStartingIDKey StartingKey;

    /// <summary>
    /// Whether the camera stays put while the sequence's window is open.
    /// </summary>
    public bool LockCamera;

    /// <summary>
    /// The text keys of the steps its window shows, one after the other.
    /// </summary>
    public List<string> StepKeys = new List<string>();

    /// <summary>
    /// Content locked while the sequence runs.
    /// </summary>
    public List<PCContentLockManagerState.EContentLockType> ContentLocks = new List<PCContentLockManagerState.EContentLockType>();
}
