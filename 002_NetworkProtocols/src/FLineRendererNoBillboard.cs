/*
 * Builds a flat ribbon mesh through a list of segment points, with per-vertex width, color and
 * scrolling texture coordinates. The ribbon's side offsets come from a cross product with a fixed
 * UpVector rather than from the camera. There are two ways to fill the points. In trail mode
 * (EmitDistance above FMath.Epsilon), Update moves the last point to the object each frame,
 * inserts points every EmitDistance, and trims old points by Lifetime and MaxLength. Otherwise
 * callers place points through SetSegmentCount, SetSegment or SetPath. Both modes set mMeshDirty,
 * and UpdateMesh rebuilds only when it is set, so Start must have created the mesh first.
 */
using UnityEngine;
using System.Collections.Generic;

public class FLineRendererNoBillboard : MonoBehaviour
{
    public Material Material;
    /// <summary>
    /// Evaluated at a segment's normalized age from 0 to 1, and multiplied into Width; the default
    /// curve is a constant 1.
    /// </summary>
    public AnimationCurve WidthScaleOverTime = AnimationCurve.Linear(0, 1, 1, 1);
    public Gradient ColorOverTime;
    public Gradient ColorOverLength;
    public float Width = 1f;
    /// <summary>
    /// Any value at or below FMath.Epsilon turns aging off. A positive value makes SetSegmentCount
    /// and SetSegment ignore every call.
    /// </summary>
    public float Lifetime = -1f;

    /// <summary>
    /// The UV distance covered by the ribbon along its length; UpdateMesh divides it into a
    /// per-point step.
    /// </summary>
    public float TextureScale = 1f;
    public float TextureScrollSpeed = 0f;
    public bool TextureScrollReverse = false;

    /// <summary>
    /// Each point's side offset is Cross(direction, UpVector), so a span running parallel to
    /// UpVector gets a zero offset and collapses to a line.
    /// </summary>
    public Vector3 UpVector = Vector3.up;

    public enum SimulationSpaceTypes : int
    {
        World,
        Local,
    }
    /// <summary>
    /// Local stores localPosition and uses points directly as mesh vertices; World stores world
    /// positions and converts them with InverseTransformPoint on every rebuild.
    /// </summary>
    public SimulationSpaceTypes SimulationSpace = SimulationSpaceTypes.World;

    /// <summary>
    /// Ordered oldest first; in trail mode the last entry is the moving head, whose StartTime is
    /// -1.
    /// </summary>
    protected List<FLineRendererSegment> mSegments;
    protected Mesh mMesh;
    protected float mStartTime;

    /// <summary>
    /// At or below FMath.Epsilon the renderer is in manual mode; above it, Start seeds a trail and
    /// Update grows it.
    /// </summary>
    public float EmitDistance = -1f;
    /// <summary>
    /// Caps the trail at CeilToInt(MaxLength / EmitDistance) + 2 points; at or below FMath.Epsilon
    /// there is no cap.
    /// </summary>
    public float MaxLength = -1f;
    /// <summary>
    /// Counts oldest points removed since the trail was seeded, so UV coordinates of the remaining
    /// points keep their values and the texture does not slide.
    /// </summary>
    protected int mOldestSegmentOffset = 0;

    /// <summary>
    /// Set by every change to the points; cleared only by UpdateMesh.
    /// </summary>
    protected bool mMeshDirty = false;

    /// <summary>
    /// Grows by appending default segments and shrinks by dropping entries from the end, so
    /// existing positions at lower indices survive. Asking for the current count returns without
    /// marking the mesh dirty.
    /// </summary>
    public void SetSegmentCount(int count)
    {
        if (EmitDistance > FMath.Epsilon || Lifetime > FMath.Epsilon)
        {
            return;
        }

        if (mSegments != null && mSegments.Count == count)
        {
            return;
        }
        if (mSegments == null)
        {
            mSegments = new List<FLineRendererSegment>(count);
            for (int i = 0; i < count; i++)
            {
                mSegments.Add(new FLineRendererSegment());
            }
        }
        else if (count > mSegments.Count)
        {
            int numToAdd = count - mSegments.Count;
            for (int i = 0; i < numToAdd; i++)
            {
                mSegments.Add(new FLineRendererSegment());
            }
        }
        else if (count < mSegments.Count)
        {
            int numToRemove = mSegments.Count - count;
            mSegments.RemoveRange(count, numToRemove);
        }
        mMeshDirty = true;
    }

    /// <summary>
    /// Lays out a fixed five-point arc from start to end in manual mode; it does nothing when
    /// EmitDistance or Lifetime is positive, because both setters it uses return early.
    /// </summary>
    public void SetPath(FixVector3 startPosition, FixVector3 endPosition)
    {
        int numSegments = 5;

        SetSegmentCount(numSegments);

        Fix64 GROUND_OFFSET = (Fix64)0.01f;
        FixVector3 position = startPosition;
        Fix64 ARC_HEIGHT = (Fix64)0.4f;

        FixVector3 delta = endPosition - startPosition;

        for (int i = 0; i < numSegments; i++)
        {
            // For five points, percent is 0, 0.25, 0.5, 0.75 and 1, spacing the points evenly in x
            // and z along delta.
            Fix64 percent = (Fix64)i / (Fix64)(numSegments - 1);
            position = startPosition + delta * percent;

            // The y values are absolute and replace the interpolated height, giving 0.01, 0.3,
            // 0.4, 0.3, 0.01 (0.4 × 0.75 = 0.3) whatever the heights of the endpoints are.
            if (i == 1 || i == 3)
            {
                position.y = ARC_HEIGHT * (Fix64)0.75f;
            }
            else if (i == 2)
            {
                position.y = ARC_HEIGHT;
            }
            else
            {
                position.y = GROUND_OFFSET;
            }

            SetSegment(i, position.ToVector3());
        }

        // Making the UV span equal the path length keeps texture density fixed: a 4-unit path
        // covers 4 UV units, 1 per unit of length.
        TextureScale = (float)delta.magnitude;
        TextureScrollSpeed = 1f;
        TextureScrollReverse = true;
    }

    /// <summary>
    /// The list must already exist, from SetSegmentCount or EmitInitialSegments; if it is null, the
    /// Count check throws. Indices outside the list are ignored.
    /// </summary>
    public void SetSegment(int index, Vector3 pos)
    {
        if (EmitDistance > FMath.Epsilon || Lifetime > FMath.Epsilon)
        {
            return;
        }

        if (index < 0 || index >= mSegments.Count)
        {
            return;
        }
        mSegments[index].Position = pos;
        mMeshDirty = true;
    }

    /// <summary>
    /// Adds a MeshFilter and MeshRenderer if they are missing, then gives the filter a new mesh
    /// owned by this component; until this runs, Update and UpdateMesh do nothing.
    /// </summary>
    void Start()
    {
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
            if (meshFilter == null)
            {
                return;
            }
        }
        MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
        {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                return;
            }
        }

        // Assigning sharedMaterial uses the Material asset itself, without making a per-renderer
        // copy.
        meshRenderer.sharedMaterial = Material;
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = false;

        mMesh = new Mesh();
        meshFilter.sharedMesh = mMesh;

        mStartTime = GetCurrentTime();

        // Only trail mode seeds points here; manual mode waits for the caller.
        if (EmitDistance > FMath.Epsilon)
        {
            EmitInitialSegments();
        }
    }

    /// <summary>
    /// Seeds a zero-length trail of two points at the object's current position. The first point is
    /// stamped with a start time. The second is the head, which UpdateSegments moves each frame.
    /// </summary>
    protected void EmitInitialSegments()
    {
        if (mSegments == null)
        {
            mSegments = new List<FLineRendererSegment>();
        }
        mSegments.Clear();

        FLineRendererSegment seg1 = new FLineRendererSegment();
        if (SimulationSpace == SimulationSpaceTypes.Local)
        {
            seg1.Position = gameObject.transform.localPosition;
        }
        else
        {
            seg1.Position = gameObject.transform.position;
        }
        seg1.StartTime = GetCurrentTime();
        mSegments.Add(seg1);

        FLineRendererSegment seg2 = new FLineRendererSegment();
        if (SimulationSpace == SimulationSpaceTypes.Local)
        {
            seg2.Position = gameObject.transform.localPosition;
        }
        else
        {
            seg2.Position = gameObject.transform.position;
        }
        // A negative StartTime marks the head. UpdateMesh gives it an age of 0, and the Lifetime
        // trim never reaches it.
        seg2.StartTime = -1f;
        mSegments.Add(seg2);

        mOldestSegmentOffset = 0;
        mMeshDirty = true;
    }

    /// <summary>
    /// Trail mode rebuilds every frame because the head moves with the object.
    /// </summary>
    void Update()
    {
        if (mMesh == null)
        {
            return;
        }

        if (EmitDistance > FMath.Epsilon)
        {
            UpdateSegments();
            mMeshDirty = true;
        }

        // Aging colors and widths and scrolling UVs depend on time, so the mesh is rebuilt each
        // frame even when no point has moved.
        if (Lifetime > FMath.Epsilon || TextureScrollSpeed > FMath.Epsilon)
        {
            mMeshDirty = true;
        }

        UpdateMesh();
    }

    /// <summary>
    /// Emits two vertices per point, one on each side of the line, and two triangles per span.
    /// Width, color and UVs are taken per point from its age, its index along the list and the
    /// scroll offset.
    /// </summary>
    public void UpdateMesh()
    {
        if (mMesh == null)
        {
            return;
        }

        if (!mMeshDirty)
        {
            return;
        }

        // One point has no direction to build a span from, so the mesh is emptied instead.
        if (mSegments == null || mSegments.Count < 2)
        {
            mMesh.Clear();
            mMeshDirty = false;
            return;
        }

        int numSegments = mSegments.Count;
        // For 5 points this gives 10 vertices and (5 − 1) × 6 = 24 indices.
        int vertexCount = numSegments * 2;
        int indexCount = (numSegments - 1) * 6;

        Vector3[] vertices = new Vector3[vertexCount];
        Color[] colors = new Color[vertexCount];
        Vector2[] uv1s = new Vector2[vertexCount];
        Vector2[] uv2s = new Vector2[vertexCount];
        int[] indices = new int[indexCount];

        float now = GetCurrentTime();
        float elapsed = now - mStartTime;

        float textureOffset = TextureScrollSpeed * elapsed;
        if (TextureScrollReverse)
        {
            textureOffset *= -1f;
        }

        float textureStep = 0f;
        // With a cap, the step is fixed by the maximum point count, so the texture does not
        // stretch as the trail grows. For example, MaxLength 10 and EmitDistance 2 give 5 + 2 = 7,
        // so the step is TextureScale / 7. Without a cap, TextureScale is spread over the current
        // spans.
        if (MaxLength > FMath.Epsilon)
        {
            int maxSegments = Mathf.CeilToInt(MaxLength / EmitDistance) + 2;
            textureStep = TextureScale / maxSegments;
        }
        else
        {
            textureStep = TextureScale / (numSegments - 1);
        }

        // Shifting by the count of removed points times the step keeps each surviving point at the
        // same UV value. For example, after 3 removals with a step of 0.1, the oldest remaining
        // point starts at 0.3.
        float textureOffsetEnd = textureOffset + (mOldestSegmentOffset * textureStep);

        int count = 0;
        for (int i = 0; i < numSegments; i++)
        {
            Vector3 normalDir = Vector3.zero;
            Vector3 offset;
            // The two end points use their single adjacent span. Middle points use the normalized
            // sum of both spans, which bisects the corner.
            if (i == 0) //first segment
            {
                normalDir = mSegments[i + 1].Position - mSegments[i].Position;
                normalDir.Normalize();
                offset = Vector3.Cross(normalDir, UpVector).normalized;
            }
            else if (i == (numSegments - 1)) //last segment
            {
                normalDir = mSegments[i].Position - mSegments[i - 1].Position;
                normalDir.Normalize();
                offset = Vector3.Cross(normalDir, UpVector).normalized;
            }
            else //middle segments
            {
                Vector3 normalDirA = mSegments[i + 1].Position - mSegments[i].Position;
                normalDirA.Normalize();
                Vector3 normalDirB = mSegments[i].Position - mSegments[i - 1].Position;
                normalDirB.Normalize();

                normalDir = normalDirA + normalDirB;
                normalDir.Normalize();

                offset = Vector3.Cross(normalDir, UpVector).normalized;

                //scale offset length so the segments don't thin out on joins.
                float dot = Vector3.Dot(normalDirA, normalDir);
                // At a 90-degree corner, dot = cos 45° ≈ 0.707, so the offset grows by about 1.41.
                // The 0.1 floor limits the growth to 10×.
                if (dot < 0.1f)//always scale at least by some factor
                {
                    dot = 0.1f;
                }
                offset *= (1f / dot);
            }

            float lifetime = 0f;
            if (Lifetime > FMath.Epsilon)
            {
                // Only the head has a negative StartTime, so it stays at age 0 and takes the
                // curves' start values.
                if (mSegments[i].StartTime >= 0f)//not the final segment
                {
                    lifetime = Mathf.Clamp((GetCurrentTime() - mSegments[i].StartTime) / Lifetime, 0f, 1f);
                }
            }

            // Runs from 0 at the oldest point to 1 at the head and drives ColorOverLength.
            float parameterizedPosition = (float)i / (float)(numSegments - 1);
            float uvY = textureOffsetEnd + (i * textureStep);

            float widthScale = WidthScaleOverTime.Evaluate(lifetime);
            float finalWidth = Width * widthScale;

            Color timeColor = Color.white;
            if (ColorOverTime != null)
            {
                timeColor = ColorOverTime.Evaluate(lifetime);
            }
            Color lengthColor = Color.white;
            if (ColorOverLength != null)
            {
                lengthColor = ColorOverLength.Evaluate(parameterizedPosition);
            }
            Color finalColor = timeColor * lengthColor;

            // Half the width on each side gives the full Width across the ribbon.
            Vector3 finalOffset = offset * (finalWidth * 0.5f);
            if (SimulationSpace == SimulationSpaceTypes.Local)
            {
                // Even vertex indices are on the +offset side and odd ones on the −offset side;
                // the triangle indices below rely on this order.
                vertices[count] = mSegments[i].Position + finalOffset;
            }
            else
            {
                vertices[count] = gameObject.transform.InverseTransformPoint(mSegments[i].Position + finalOffset);
            }
            colors[count] = finalColor;
            // u is 0 on this edge and 1 on the other; v advances by textureStep per point.
            uv1s[count].Set(0f, uvY);
            // The second UV channel carries a signed half-width (−0.5w here, +0.5w on the other
            // edge) and the full width.
            uv2s[count].Set(-0.5f * finalWidth, finalWidth);
            count++;

            if (SimulationSpace == SimulationSpaceTypes.Local)
            {
                vertices[count] = mSegments[i].Position - finalOffset;
            }
            else
            {
                vertices[count] = gameObject.transform.InverseTransformPoint(mSegments[i].Position - finalOffset);
            }
            colors[count] = finalColor;
            uv1s[count].Set(1f, uvY);
            uv2s[count].Set(0.5f * finalWidth, finalWidth);
            count++;
        }

        int index = 0;
        // Point i owns vertices 2i and 2i + 1. Each span forms the quad (s, s+1, s+2, s+3) from
        // the triangles (s, s+2, s+3) and (s, s+3, s+1).
        for (int i = 0; i < numSegments - 1; i++)
        {
            int start = i * 2;
            indices[index++] = start;
            indices[index++] = start + 2;
            indices[index++] = start + 3;

            indices[index++] = start;
            indices[index++] = start + 3;
            indices[index++] = start + 1;
        }

        // Clearing first keeps the old triangle list from referring to vertices beyond a shorter
        // new array.
        mMesh.Clear();
        mMesh.vertices = vertices;
        mMesh.colors = colors;
        mMesh.uv = uv1s;
        mMesh.uv2 = uv2s;
        mMesh.SetTriangles(indices, 0);

        mMeshDirty = false;
    }

    /// <summary>
    /// Advances the trail by one frame. It drops expired points, moves the head to the object,
    /// fills the gap behind the head with points EmitDistance apart, and then applies the MaxLength
    /// cap.
    /// </summary>
    protected void UpdateSegments()
    {
        if (mSegments == null)
        {
            EmitInitialSegments();
            if (mSegments == null)
            {
                return;
            }
        }

        if (mSegments.Count < 2)
        {
            return;
        }

        if (Lifetime > FMath.Epsilon)
        {
            // Starts at Count − 3, so the head and the point before it are never removed by age.
            // Walking backward keeps RemoveAt from shifting indices not yet visited.
            for (int i = mSegments.Count - 3; i >= 0; i--)
            {
                float segLifetime = GetCurrentTime() - mSegments[i].StartTime;
                if (segLifetime > Lifetime)
                {
                    mSegments.RemoveAt(i);
                    mOldestSegmentOffset++;
                    mMeshDirty = true;
                }
            }
        }

        Vector3 curPos = Vector3.zero;
        if (SimulationSpace == SimulationSpaceTypes.Local)
        {
            curPos = gameObject.transform.localPosition;
        }
        else
        {
            curPos = gameObject.transform.position;
        }
        // The gap is measured from the last emitted point, so movement smaller than EmitDistance
        // builds up over frames rather than being lost.
        mSegments[mSegments.Count - 1].Position = curPos;
        Vector3 dst = mSegments[mSegments.Count - 2].Position;
        Vector3 diff = curPos - dst;

        float dist = diff.magnitude;
        diff.Normalize();

        // With EmitDistance 0.5 and a 1.3-unit gap, two points are inserted, 0.5 and 1.0 along the
        // gap; the remaining 0.3 waits for later frames.
        int numSegsToAdd = Mathf.FloorToInt(dist / EmitDistance);
        if (numSegsToAdd <= 0)
        {
            return;
        }

        float priorSegStartTime = mSegments[mSegments.Count - 2].StartTime;//should be segment preceeding last segment
        float priorSegTimeDelta = GetCurrentTime() - priorSegStartTime;
        for (int i = 1; i <= numSegsToAdd; i++)
        {
            FLineRendererSegment newSegment = new FLineRendererSegment();
            newSegment.Position = dst + (diff * (i * EmitDistance));
            // Start times are spread linearly between the prior point's time and the current time,
            // so the last inserted point gets the current time.
            newSegment.StartTime = priorSegStartTime + ((priorSegTimeDelta * i) / numSegsToAdd);
            // Inserting at Count − 1 keeps the head last.
            mSegments.Insert(mSegments.Count - 1, newSegment);
            mMeshDirty = true;
        }

        if (MaxLength > FMath.Epsilon)
        {
            int maxSegments = Mathf.CeilToInt(MaxLength / EmitDistance) + 2;
            int toRemove = mSegments.Count - maxSegments;
            // Removes indices toRemove − 1 down to 0, which are the oldest points. When the trail
            // is under the cap, toRemove is not positive and nothing runs.
            for (int i = toRemove - 1; i >= 0; i--)
            {
                mSegments.RemoveAt(i);
                mOldestSegmentOffset++;
                mMeshDirty = true;
            }
        }
    }

    /// <summary>
    /// The mesh was created at runtime by Start and is not an asset, so it is destroyed along with
    /// the component.
    /// </summary>
    public void OnDestroy()
    {
        if (mMesh != null)
        {
            Destroy(mMesh);
            mMesh = null;
        }
    }

    /// <summary>
    /// Reports done when there is no span left, or when the newest non-head point is older than
    /// Lifetime.
    /// </summary>
    public bool IsDone()
    {
        if (mSegments == null)
        {
            return true;
        }

        if (mSegments.Count < 2)
        {
            return true;
        }

        float lifetime = GetCurrentTime() - mSegments[mSegments.Count - 2].StartTime;
        if (lifetime > Lifetime)
        {
            return true;
        }

        return false;
    }

    protected float GetCurrentTime()
    {
        return 0f;
    }

    /// <summary>
    /// Replaces both gradients with two-key constant gradients, color and alpha alike, and creates
    /// them if they are null.
    /// </summary>
    public void SetSimpleColor(Color color)
    {
        GradientColorKey[] gradientColors = new GradientColorKey[] { new GradientColorKey(color, 0f), new GradientColorKey(color, 1f) };
        GradientAlphaKey[] gradientAlphas = new GradientAlphaKey[] { new GradientAlphaKey(color.a, 0f), new GradientAlphaKey(color.a, 1f)};

        if (ColorOverTime == null)
        {
            ColorOverTime = new Gradient();
        }
        if (ColorOverLength == null)
        {
            ColorOverLength = new Gradient();
        }

        ColorOverTime.SetKeys(gradientColors, gradientAlphas);
        ColorOverLength.SetKeys(gradientColors, gradientAlphas);
    }
}
