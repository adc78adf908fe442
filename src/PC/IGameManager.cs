using System;

namespace PC
{
    /// <summary>
    /// The state of the running game, from its set-up to its end, and the save, load and exit
    /// requests that change it.
    /// </summary>
    public interface IGameManager
    {
        event Action EventGameStarting;
        event Action EventGameLoaded;
        event Action EventGameReadyToPlay;
        event Action EventGameOver;
        event Action EventBeforeGameSaved;
        event Action EventAfterGameSaveCompleted;

        string GetQuickSaveID { get; }

        bool IsGameInitialized();
        bool IsGameStarted();
        bool IsGameReadyToPlay();
        bool IsGameLoadingFromSave();
        bool IsGameDisposing();
        bool HasActiveLoadingScreen();
        bool CanSave();

        /// <summary>
        /// Removes the listener from <see cref="EventGameReadyToPlay"/> once that event has been raised.
        /// </summary>
        void RemoveOnGameReadyToPlayListenerIfWasInvoked(Action listener);

        void StartBlockSaveByElement(UnityEngine.Object element);
        void StopBlockSaveByElement(UnityEngine.Object element);

        void Load(string saveId);
        void LoadMainMenu();
        void ExitGame();
    }
}
