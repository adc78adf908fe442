// Stand-in for LeanTween (Dented Pixel): one running tween and its chained settings. Written for this
// project's stand-in engine.
using System;
using UnityEngine;

/// <summary>
/// A LeanTween tween: what it animates, over how long, its ease, ping-pong looping, scaled or
/// unscaled time, and its update and complete callbacks. The start value is read on its first step.
/// </summary>
public class LTDescr
{
    /// <summary>
    /// Lets the last frame of a tween land on its end despite float rounding of the frame times.
    /// </summary>
    private const float Epsilon = 1e-5f;

    private const float BackOvershoot = 1.70158f;

    private static int NextId = 1;

    /// <summary>
    /// The object the tween belongs to (cancelled with it, dropped when it is destroyed); null for
    /// value tweens and delayed calls made without one.
    /// </summary>
    internal readonly GameObject Target;

    internal readonly float Duration;
    internal bool Active = true;
    internal bool UseUnscaledTime;

    /// <summary>
    /// Reads the start value on the first step.
    /// </summary>
    private readonly Action Begin;

    /// <summary>
    /// Writes the value at an eased progress (0 start, 1 end) and returns what the update callback gets.
    /// </summary>
    private readonly Func<float, float> Apply;

    private Action OnComplete;
    private Action<float> OnUpdate;
    private LeanTweenType EaseType = LeanTweenType.linear;
    private bool PingPong;

    /// <summary>
    /// How many more legs (one way each) a ping-pong plays; -1 without end.
    /// </summary>
    private int PingPongLegs;

    private bool Initialized;
    private float Passed;
    private float Direction = 1f;

    internal LTDescr(GameObject target, float time, Action begin, Func<float, float> apply)
    {
        Target = target;
        Duration = time;
        Begin = begin;
        Apply = apply;
    }

    /// <summary>
    /// The tween's number, for <see cref="LeanTween.cancel(int)"/> and <see cref="LeanTween.isTweening(int)"/>.
    /// </summary>
    public int id { get; } = NextId++;

    public LTDescr setOnComplete(Action onComplete)
    {
        OnComplete = onComplete;
        return this;
    }

    /// <summary>
    /// Called each step with the current value (value tweens) or the eased progress (other tweens).
    /// </summary>
    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        OnUpdate = onUpdate;
        return this;
    }

    /// <summary>
    /// With true, the tween runs on unscaled time, so it plays on while the time scale is 0.
    /// </summary>
    public LTDescr setIgnoreTimeScale(bool useUnScaledTime)
    {
        UseUnscaledTime = useUnScaledTime;
        return this;
    }

    /// <summary>
    /// Plays the tween to its end and back without end.
    /// </summary>
    public LTDescr setLoopPingPong() => setLoopPingPong(-1);

    /// <summary>
    /// Plays the tween back and forth, each one-way leg counting as one loop; 0 or less loops forever.
    /// </summary>
    public LTDescr setLoopPingPong(int loops)
    {
        PingPong = true;
        PingPongLegs = loops > 0 ? loops : -1;
        return this;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        EaseType = easeType;
        return this;
    }

    public LTDescr setEaseLinear() => setEase(LeanTweenType.linear);

    /// <summary>
    /// Advances the tween by a frame's time; true once it has played its last leg.
    /// </summary>
    internal bool Step(float deltaTime)
    {
        if (!Initialized)
        {
            Initialized = true;
            Begin?.Invoke();
        }
        Passed += deltaTime * Direction;
        bool legDone = Direction > 0f ? Passed + Epsilon >= Duration : Passed - Epsilon <= 0f;
        Passed = Math.Clamp(Passed, 0f, Duration);
        if (legDone)
        {
            Passed = Direction > 0f ? Duration : 0f;
        }
        float progress = Duration > 0f ? Passed / Duration : Direction > 0f ? 1f : 0f;
        float eased = EaseType == LeanTweenType.easeInBack ? progress * progress * ((BackOvershoot + 1f) * progress - BackOvershoot) : progress;
        float value = Apply != null ? Apply(eased) : eased;
        OnUpdate?.Invoke(value);
        if (!legDone)
        {
            return false;
        }
        if (!PingPong || PingPongLegs == 1)
        {
            return true;
        }
        if (PingPongLegs > 1)
        {
            PingPongLegs--;
        }
        Direction = -Direction;
        return false;
    }

    internal void Complete() => OnComplete?.Invoke();
}
