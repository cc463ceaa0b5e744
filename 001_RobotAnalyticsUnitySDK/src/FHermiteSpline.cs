using UnityEngine;

/// <summary>
/// The arithmetic a spline needs on its point type.
/// </summary>
public interface ISplineHelper<T>
{
	T Add(T a, T b);
	T Scale(T a, float s);
}

/// <summary>
/// A cubic Hermite spline through points at increasing parameter values, with an in and an out
/// tangent at each point. Evaluate(t) clamps t to the first and last parameter.
/// </summary>
public class FHermiteSpline<T>
{
	protected ISplineHelper<T> mHelper;
	protected T[] mPoints;
	protected float[] mTimes;
	protected T[] mInTangents;
	protected T[] mOutTangents;

	public FHermiteSpline(ISplineHelper<T> helper)
	{
		mHelper = helper;
	}

	public void Set(T[] points, float[] times, T[] inTangents, T[] outTangents)
	{
		mPoints = points;
		mTimes = times;
		mInTangents = inTangents;
		mOutTangents = outTangents;
	}

	/// <summary>
	/// Catmull-Rom tangents: at each inner point the slope between its neighbours, at the ends the
	/// slope to the one neighbour.
	/// </summary>
	public static FHermiteSpline<T> CreateCatmullRom(ISplineHelper<T> helper, T[] points, float[] times)
	{
		int n = points.Length;
		T[] tangents = new T[n];
		for (int i = 0; i < n; i++)
		{
			int prev = i > 0 ? i - 1 : i;
			int next = i < n - 1 ? i + 1 : i;
			float dt = times[next] - times[prev];
			tangents[i] = dt > 0f ? helper.Scale(helper.Add(points[next], helper.Scale(points[prev], -1f)), 1f / dt) : helper.Scale(points[i], 0f);
		}
		FHermiteSpline<T> spline = new FHermiteSpline<T>(helper);
		spline.Set(points, times, tangents, tangents);
		return spline;
	}

	public T Evaluate(float t)
	{
		int last = mPoints.Length - 1;
		if (last <= 0 || t <= mTimes[0])
		{
			return mPoints[0];
		}
		if (t >= mTimes[last])
		{
			return mPoints[last];
		}
		int i = 0;
		while (t > mTimes[i + 1])
		{
			i++;
		}
		float dt = mTimes[i + 1] - mTimes[i];
		float s = (t - mTimes[i]) / dt;
		float s2 = s * s, s3 = s2 * s;
		T result = mHelper.Scale(mPoints[i], 2f * s3 - 3f * s2 + 1f);
		result = mHelper.Add(result, mHelper.Scale(mOutTangents[i], (s3 - 2f * s2 + s) * dt));
		result = mHelper.Add(result, mHelper.Scale(mPoints[i + 1], -2f * s3 + 3f * s2));
		return mHelper.Add(result, mHelper.Scale(mInTangents[i + 1], (s3 - s2) * dt));
	}
}

public class FVector2SplineHelper : ISplineHelper<Vector2>
{
	public static readonly FVector2SplineHelper Instance = new FVector2SplineHelper();

	public Vector2 Add(Vector2 a, Vector2 b)
	{
		return a + b;
	}

	public Vector2 Scale(Vector2 a, float s)
	{
		return a * s;
	}
}

public class FVector3SplineHelper : ISplineHelper<Vector3>
{
	public static readonly FVector3SplineHelper Instance = new FVector3SplineHelper();

	public Vector3 Add(Vector3 a, Vector3 b)
	{
		return a + b;
	}

	public Vector3 Scale(Vector3 a, float s)
	{
		return a * s;
	}

	public static FHermiteSpline<Vector3> Create()
	{
		return new FHermiteSpline<Vector3>(Instance);
	}

	public static FHermiteSpline<Vector3> CreateCatmullRom(Vector3[] points, float[] times)
	{
		return FHermiteSpline<Vector3>.CreateCatmullRom(Instance, points, times);
	}
}
