using UnityEngine;

/// <summary>
/// Eases between two values over a duration along the curves of EasingType. The time is clamped to
/// 0..duration, so times past the end give the end value and negative times the start value.
/// </summary>
public static class Easing
{
	public static float Apply(float start, float end, float time, float duration, EasingType type)
	{
		return start + (end - start) * Curve(duration > 0.0f ? Mathf.Clamp01(time / duration) : 1.0f, type);
	}

	public static Vector3 Apply(Vector3 start, Vector3 end, float time, float duration, EasingType type)
	{
		return start + (end - start) * Curve(duration > 0.0f ? Mathf.Clamp01(time / duration) : 1.0f, type);
	}

	/// <summary>
	/// Maps t in 0..1 onto the curve; every curve starts at 0 and ends at 1.
	/// </summary>
	private static float Curve(float t, EasingType type)
	{
		switch (type)
		{
		case EasingType.IN_QUADRATIC:		return t * t;
		case EasingType.OUT_QUADRATIC:		return 1.0f - (1.0f - t) * (1.0f - t);
		case EasingType.IN_OUT_QUADRATIC:	return t < 0.5f ? 2.0f * t * t : 1.0f - 2.0f * (1.0f - t) * (1.0f - t);
		case EasingType.IN_CUBIC:			return t * t * t;
		case EasingType.OUT_CUBIC:			return 1.0f - (1.0f - t) * (1.0f - t) * (1.0f - t);
		case EasingType.IN_OUT_CUBIC:		return t < 0.5f ? 4.0f * t * t * t : 1.0f - 4.0f * (1.0f - t) * (1.0f - t) * (1.0f - t);
		case EasingType.IN_SINE:			return 1.0f - Mathf.Cos(t * Mathf.PI / 2.0f);
		case EasingType.OUT_SINE:			return Mathf.Sin(t * Mathf.PI / 2.0f);
		case EasingType.IN_OUT_SINE:		return (1.0f - Mathf.Cos(t * Mathf.PI)) / 2.0f;
		case EasingType.IN_EXPONENTIAL:		return t <= 0.0f ? 0.0f : (float)System.Math.Pow(2.0, 10.0 * (t - 1.0));
		case EasingType.OUT_EXPONENTIAL:	return t >= 1.0f ? 1.0f : 1.0f - (float)System.Math.Pow(2.0, -10.0 * t);
		case EasingType.IN_OUT_EXPONENTIAL:
			if (t <= 0.0f || t >= 1.0f)		return t;
			return t < 0.5f ? (float)System.Math.Pow(2.0, 20.0 * t - 10.0) / 2.0f : 1.0f - (float)System.Math.Pow(2.0, 10.0 - 20.0 * t) / 2.0f;
		case EasingType.IN_CIRCULAR:		return 1.0f - (float)System.Math.Sqrt(1.0 - t * t);
		case EasingType.OUT_CIRCULAR:		return (float)System.Math.Sqrt(1.0 - (t - 1.0) * (t - 1.0));
		case EasingType.IN_OUT_CIRCULAR:
			return t < 0.5f ? (1.0f - (float)System.Math.Sqrt(1.0 - 4.0 * t * t)) / 2.0f : (1.0f + (float)System.Math.Sqrt(1.0 - (2.0 * t - 2.0) * (2.0 * t - 2.0))) / 2.0f;
		default:							return t;
		}
	}
}
