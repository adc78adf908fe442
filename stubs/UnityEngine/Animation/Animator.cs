// Stand-in for UnityEngine.Animator and UnityEngine.AnimatorCullingMode (Unity engine), written for
// this project's stand-in engine. The stand-in poses nothing: an animator holds the state it is in
// and moves to the states that its triggers and bools name, and calls the events of the clip it plays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullCompletely = 2
    }

    /// <summary>
    /// Plays the states of its controller on one layer. Setting a trigger, or a bool to true, blends
    /// into the state of that name over <see cref="TransitionDuration"/> seconds of animator time
    /// (game time times <see cref="speed"/>, or the time given to <see cref="Update"/>); during the
    /// blend that state is the next state, after it the current one. Nothing moves while the
    /// animator is off or its object inactive: a request made then waits for it. It starts in its
    /// controller's default state, that of the first clip, and again when switched back on. Each
    /// frame it moves on, and the clip of its current state calls the events it passes (a state
    /// reached by a blend starts its clip when the blend ends; clips do not loop).
    /// </summary>
    public class Animator : Behaviour
    {
        private const float TransitionDuration = 0.25f;

        private static readonly Dictionary<int, string> HashedNames = new Dictionary<int, string>();

        private static readonly List<Animator> Enabled = new List<Animator>();

        [SerializeField]
        private RuntimeAnimatorController Controller;

        [SerializeField]
        private float Speed = 1f;

        [SerializeField]
        private AnimatorCullingMode CullingMode;

        [NonSerialized]
        private string CurrentState = string.Empty;

        [NonSerialized]
        private string NextState;

        [NonSerialized]
        private string RequestedState;

        [NonSerialized]
        private float TransitionTime;

        [NonSerialized]
        private float LastTime = float.NaN;

        [NonSerialized]
        private float StateTime;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => Controller;
            set => Controller = value;
        }

        public float speed
        {
            get => Speed;
            set
            {
                Advance(0f);
                Speed = value;
            }
        }

        public AnimatorCullingMode cullingMode
        {
            get => CullingMode;
            set => CullingMode = value;
        }

        /// <summary>
        /// The controller's parameters (none without a controller).
        /// </summary>
        public AnimatorControllerParameter[] parameters =>
            Controller != null ? Controller.Parameters.Select(p => new AnimatorControllerParameter { name = p.name, type = p.type }).ToArray()
                : Array.Empty<AnimatorControllerParameter>();

        /// <summary>
        /// The id of a name, as states and parameters may be named by; the same name always gives
        /// the same id.
        /// </summary>
        public static int StringToHash(string name)
        {
            lock (HashedNames)
            {
                int hash = name.Aggregate(17, (h, c) => unchecked(h * 31 + c));
                HashedNames[hash] = name;
                return hash;
            }
        }

        #region Parameters

        public void SetTrigger(string name) => SetSwitch(name, true);

        public void ResetTrigger(string name) => SetSwitch(name, false);

        public void SetBool(string name, bool value) => SetSwitch(name, value);

        public void SetBool(int id, bool value) => SetSwitch(HashedNames.TryGetValue(id, out var name) ? name : id.ToString(), value);

        private void SetSwitch(string name, bool value)
        {
            Advance(0f);
            if (value)
            {
                RequestedState = name;
            }
            else if (RequestedState == name)
            {
                RequestedState = null;
            }
            Advance(0f);
        }

        #endregion

        #region States

        /// <summary>
        /// Goes straight to the state, its clip at the start time (a share of its length). The
        /// stand-in has one layer, so the layer is not looked at.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            Advance(0f);
            CurrentState = stateName;
            NextState = null;
            StateTime = normalizedTime * (Clip(stateName)?.length ?? 0f);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) =>
            Play(HashedNames.TryGetValue(stateNameHash, out var stateName) ? stateName : stateNameHash.ToString(), layer, normalizedTime);

        /// <summary>
        /// Moves the animator on by the given seconds (times <see cref="speed"/>).
        /// </summary>
        public void Update(float deltaTime) => Advance(deltaTime * Speed);

        /// <summary>
        /// Moves each animator that is on up to the frame's time: the engine's loop calls it after Update.
        /// </summary>
        internal static void UpdateAll()
        {
            Enabled.RemoveAll(a => a.IsDestroyed);
            foreach (var animator in Enabled.ToList())
            {
                animator.Advance(0f);
            }
        }

        private void OnEnable()
        {
            LastTime = float.NaN;
            Enabled.Add(this);
        }

        /// <summary>
        /// Switched off, it forgets its state and requests, as Unity's animator does: it starts
        /// again in its default state.
        /// </summary>
        private void OnDisable()
        {
            Enabled.Remove(this);
            CurrentState = string.Empty;
            NextState = null;
            RequestedState = null;
            StateTime = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance(0f);
            return new AnimatorStateInfo(CurrentState);
        }

        public int GetNextAnimatorClipInfoCount(int layerIndex) => GetNextAnimatorClipInfo(layerIndex).Length;

        /// <summary>
        /// The clip of the state being blended into; none when no blend runs or the state has no
        /// clip.
        /// </summary>
        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
        {
            Advance(0f);
            var clip = NextState == null ? null : Clip(NextState);
            return clip == null ? Array.Empty<AnimatorClipInfo>() : new[] { new AnimatorClipInfo(clip) };
        }

        /// <summary>
        /// Brings the animator up to the game time, starts the blend that the last trigger or bool
        /// asks for, then moves on by the extra seconds of animator time.
        /// </summary>
        private void Advance(float extraTime)
        {
            float now = Time.time;
            float elapsed = float.IsNaN(LastTime) ? 0f : Mathf.Max(0f, now - LastTime) * Speed;
            LastTime = now;
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (CurrentState.Length == 0 && NextState == null && Controller != null && Controller.AnimationClips.Length > 0)
            {
                CurrentState = Controller.AnimationClips[0].name;
            }
            Blend(elapsed);
            if (RequestedState != null && RequestedState != (NextState ?? CurrentState))
            {
                NextState = RequestedState;
                TransitionTime = 0f;
            }
            RequestedState = null;
            Blend(extraTime);
        }

        /// <summary>
        /// Moves the current state's clip on by the time, calling the events it passes, and the blend.
        /// </summary>
        private void Blend(float time)
        {
            float from = StateTime;
            StateTime += time;
            var passed = Clip(CurrentState)?.Events.Where(e => e.Time >= from && e.Time < StateTime).ToList();
            foreach (var clipEvent in passed ?? new List<AnimationEvent>())
            {
                foreach (var script in GetComponents<MonoBehaviour>())
                {
                    Messages.Send(script, clipEvent.FunctionName);
                }
            }
            if (NextState == null)
            {
                return;
            }
            TransitionTime += time;
            if (TransitionTime >= TransitionDuration)
            {
                CurrentState = NextState;
                NextState = null;
                StateTime = 0f;
            }
        }

        private AnimationClip Clip(string state) => Controller?.AnimationClips.FirstOrDefault(c => c != null && c.name == state);

        #endregion
    }
}
