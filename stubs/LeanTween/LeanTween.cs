// Stand-in for LeanTween (Dented Pixel): starting, cancelling and stepping tweens. Written for this
// project's stand-in engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts tweens of objects and values, stepped by the engine loop once a frame after the scripts'
/// Update. A finished tween is removed before its complete callback runs, so the callback may start
/// the next one; a tween whose object was destroyed is dropped without its callback.
/// </summary>
public static class LeanTween
{
    private static readonly List<LTDescr> Tweens = new List<LTDescr>();

    static LeanTween()
    {
        EngineLoop.TweenStep += Step;
    }

    #region Tweens

    /// <summary>
    /// Fades a canvas group's alpha.
    /// </summary>
    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        float from = 0f;
        return Add(canvasGroup.gameObject, time, () => from = canvasGroup.alpha, p =>
        {
            canvasGroup.alpha = from + (to - from) * p;
            return p;
        });
    }

    /// <summary>
    /// Tints the UI graphics of a rect transform and of its children, from the colour of the first.
    /// </summary>
    public static LTDescr color(RectTransform rectTransform, Color to, float time)
    {
        Graphic[] graphics = null;
        Color from = to;
        return Add(rectTransform.gameObject, time, () =>
        {
            graphics = rectTransform.GetComponentsInChildren<Graphic>(true);
            from = graphics.Length > 0 ? graphics[0].color : to;
        }, p =>
        {
            var tint = new Color(from.r + (to.r - from.r) * p, from.g + (to.g - from.g) * p, from.b + (to.b - from.b) * p, from.a + (to.a - from.a) * p);
            foreach (var graphic in graphics)
            {
                if (graphic)
                {
                    graphic.color = tint;
                }
            }
            return p;
        });
    }

    /// <summary>
    /// Calls back once the given time has passed.
    /// </summary>
    public static LTDescr delayedCall(float delayTime, Action callback) => delayedCall(null, delayTime, callback);

    /// <summary>
    /// Calls back once the given time has passed, unless the object is cancelled or destroyed first.
    /// </summary>
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) =>
        Add(gameObject, delayTime, null, null).setOnComplete(callback);

    /// <summary>
    /// Moves an object to a world position.
    /// </summary>
    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        var transform = gameObject.transform;
        var from = Vector3.zero;
        return Add(gameObject, time, () => from = transform.position, p =>
        {
            transform.position = Lerp(from, to, p);
            return p;
        });
    }

    /// <summary>
    /// Moves a UI element's anchored position.
    /// </summary>
    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        var from = Vector3.zero;
        return Add(rectTrans.gameObject, time, () => from = rectTrans.anchoredPosition3D, p =>
        {
            rectTrans.anchoredPosition3D = Lerp(from, to, p);
            return p;
        });
    }

    /// <summary>
    /// Moves an object along the world x axis.
    /// </summary>
    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        var transform = gameObject.transform;
        float from = 0f;
        return Add(gameObject, time, () => from = transform.position.x, p =>
        {
            var position = transform.position;
            transform.position = new Vector3(from + (to - from) * p, position.y, position.z);
            return p;
        });
    }

    /// <summary>
    /// Moves an object along its parent's x axis.
    /// </summary>
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        var transform = gameObject.transform;
        float from = 0f;
        return Add(gameObject, time, () => from = transform.localPosition.x, p =>
        {
            var position = transform.localPosition;
            transform.localPosition = new Vector3(from + (to - from) * p, position.y, position.z);
            return p;
        });
    }

    /// <summary>
    /// Scales an object's local scale.
    /// </summary>
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var transform = gameObject.transform;
        var from = Vector3.zero;
        return Add(gameObject, time, () => from = transform.localScale, p =>
        {
            transform.localScale = Lerp(from, to, p);
            return p;
        });
    }

    /// <summary>
    /// Scales an object's local scale on the y axis.
    /// </summary>
    public static LTDescr scaleY(GameObject gameObject, float to, float time)
    {
        var transform = gameObject.transform;
        float from = 0f;
        return Add(gameObject, time, () => from = transform.localScale.y, p =>
        {
            var scale = transform.localScale;
            transform.localScale = new Vector3(scale.x, from + (to - from) * p, scale.z);
            return p;
        });
    }

    /// <summary>
    /// Tweens a number; the update callback receives it each step.
    /// </summary>
    public static LTDescr value(float from, float to, float time) => Add(null, time, null, p => from + (to - from) * p);

    /// <summary>
    /// Tweens a number belonging to an object and hands it to the callback each step.
    /// </summary>
    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) =>
        Add(gameObject, time, null, p => from + (to - from) * p).setOnUpdate(callOnUpdate);

    #endregion

    #region Control

    /// <summary>
    /// Stops every tween of the object, without their complete callbacks.
    /// </summary>
    public static void cancel(GameObject gameObject)
    {
        foreach (var tween in Tweens.Where(t => t.Active && ReferenceEquals(t.Target, gameObject)).ToList())
        {
            Remove(tween);
        }
    }

    public static void cancel(RectTransform rectTransform) => cancel(rectTransform.gameObject);

    /// <summary>
    /// Stops the tween with the given id, without its complete callback.
    /// </summary>
    public static void cancel(int uniqueId) => cancel(uniqueId, false);

    /// <summary>
    /// Stops the tween with the given id, calling its complete callback if asked.
    /// </summary>
    public static void cancel(int uniqueId, bool callOnComplete)
    {
        var tween = Tweens.FirstOrDefault(t => t.Active && t.id == uniqueId);
        if (tween == null)
        {
            return;
        }
        Remove(tween);
        if (callOnComplete)
        {
            Complete(tween);
        }
    }

    /// <summary>
    /// Whether any tween of the object is still running.
    /// </summary>
    public static bool isTweening(GameObject gameObject) => Tweens.Any(t => t.Active && ReferenceEquals(t.Target, gameObject));

    /// <summary>
    /// Whether the tween with the given id is still running.
    /// </summary>
    public static bool isTweening(int uniqueId) => Tweens.Any(t => t.Active && t.id == uniqueId);

    #endregion

    #region Stepping

    private static LTDescr Add(GameObject target, float time, Action begin, Func<float, float> apply)
    {
        var tween = new LTDescr(target, time, begin, apply);
        Tweens.Add(tween);
        return tween;
    }

    private static void Remove(LTDescr tween)
    {
        tween.Active = false;
        Tweens.Remove(tween);
    }

    private static void Step(float deltaTime, float unscaledDeltaTime)
    {
        foreach (var tween in Tweens.ToArray())
        {
            if (!tween.Active)
            {
                continue;
            }
            if (!ReferenceEquals(tween.Target, null) && !tween.Target)
            {
                Remove(tween);
                continue;
            }
            bool finished;
            try
            {
                finished = tween.Step(tween.UseUnscaledTime ? unscaledDeltaTime : deltaTime);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Remove(tween);
                continue;
            }
            if (finished && tween.Active)
            {
                Remove(tween);
                Complete(tween);
            }
        }
    }

    private static void Complete(LTDescr tween)
    {
        try
        {
            tween.Complete();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private static Vector3 Lerp(Vector3 from, Vector3 to, float p) =>
        new Vector3(from.x + (to.x - from.x) * p, from.y + (to.y - from.y) * p, from.z + (to.z - from.z) * p);

    #endregion
}
