using UnityEngine;

/// <summary>
/// Small math helpers shared by the path followers.
/// </summary>
public class MathUtils
{
	/// <summary>
	/// Sine ease-in / ease-out of t in 0..1: the speed rises along a quarter sine until k1, stays
	/// constant until k2, then falls along a quarter sine to the end, and the result is scaled so
	/// that 0 maps to 0 and 1 to 1. k1 = 0 and k2 = 1 leave t unchanged.
	/// </summary>
	public static float Ease(float t, float k1, float k2)
	{
		t = Mathf.Clamp01(t);
		k1 = Mathf.Clamp01(k1);
		k2 = Mathf.Clamp(k2, k1, 1.0f);

		float twoOverPi = 2.0f / Mathf.PI;
		float f = k1 * twoOverPi + k2 - k1 + (1.0f - k2) * twoOverPi;
		if (f <= 0.0f)
		{
			return t;
		}

		float s;
		if (t < k1)
		{
			s = k1 * twoOverPi * (Mathf.Sin((t / k1) * Mathf.PI * 0.5f - Mathf.PI * 0.5f) + 1.0f);
		}
		else if (t < k2)
		{
			s = k1 * twoOverPi + t - k1;
		}
		else
		{
			s = k1 * twoOverPi + k2 - k1 + (1.0f - k2) * twoOverPi * Mathf.Sin(((t - k2) / (1.0f - k2)) * Mathf.PI * 0.5f);
		}

		return s / f;
	}
}
