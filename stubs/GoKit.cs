// Stand-in for the GoKit tween library (Go, GoTweenConfig, GoEaseType): a small working tween engine.
// Each tween moves its transform's local position or local scale from where it is at Go.to to the
// given value over the duration, eased, advanced by the host every frame, ending exactly on the value.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GoEaseType { CircOut, SineOut }

public class GoTweenConfig
{
    internal Vector3? localPositionEnd, scaleEnd;
    internal GoEaseType easeType;

    public GoTweenConfig localPosition(Vector3 endValue)
    {
        localPositionEnd = endValue;
        return this;
    }

    public GoTweenConfig scale(Vector3 endValue)
    {
        scaleEnd = endValue;
        return this;
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }
}

public static class Go
{
    class Tween
    {
        public Transform target;
        public float duration, elapsed;
        public Vector3 fromPosition, fromScale;
        public GoTweenConfig config;
    }

    static readonly List<Tween> tweens = new List<Tween>();

    public static void to(Transform target, float duration, GoTweenConfig config) =>
        tweens.Add(new Tween { target = target, duration = duration, fromPosition = target.localPosition, fromScale = target.localScale, config = config });

    /// <summary>Stops the target's tweens where they are.</summary>
    public static void killAllTweensWithTarget(object target) => tweens.RemoveAll(t => ReferenceEquals(t.target, target));

    internal static void Clear() => tweens.Clear();

    internal static void Update(float deltaTime)
    {
        foreach (var t in tweens.ToArray())
        {
            if (!t.target)
            {
                tweens.Remove(t);
                continue;
            }
            t.elapsed += deltaTime;
            float p = Math.Min(1, t.elapsed / t.duration);
            float e = t.config.easeType == GoEaseType.CircOut ? MathF.Sqrt(1 - (p - 1) * (p - 1)) : MathF.Sin(p * MathF.PI / 2);
            if (t.config.localPositionEnd is Vector3 position) t.target.localPosition = p < 1 ? t.fromPosition + (position - t.fromPosition) * e : position;
            if (t.config.scaleEnd is Vector3 scale) t.target.localScale = p < 1 ? t.fromScale + (scale - t.fromScale) * e : scale;
            if (p >= 1) tweens.Remove(t);
        }
    }
}
