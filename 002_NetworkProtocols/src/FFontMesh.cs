/*
 * Builds a Unity mesh of text glyph quads on this object's MeshFilter and MeshRenderer. Each
 * property setter rebuilds a single text span through UpdateSpans, then rebuilds the mesh through
 * UpdateMesh. Changing style or size first drops the cached font, so it is looked up again.
 * UpdateMesh lays out the span and scales it so one font line equals TargetHeight. It then centers
 * the result on the local origin and merges every non-empty quad group into one vertex buffer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// MonoBehaviour for rendering 3D text with Unity
/// </summary>
public class FFontMesh : MonoBehaviour
{
	protected Mesh mMesh;
	protected MeshFilter mMeshFilter;
	protected MeshRenderer mMeshRenderer;
	protected FFont mFont;
	
	[SerializeField]
	[HideInInspector]
	protected Color mBaseColor = Color.white;
	
	[SerializeField]
	[HideInInspector]
	protected string mBaseFontStyle = "DefaultStyleStroke";
	
	[SerializeField]
	[HideInInspector]
	protected int mBasePointSize = 48;
	
	public float TargetHeight = 1.0f;
	
	protected string mText = string.Empty;
	
	protected List<FTextSpan> mSpans = new List<FTextSpan>();
	
	/// <summary>
	/// The material this component owns. It is destroyed before being replaced and again on
	/// destroy.
	/// </summary>
	private Material mMaterial;
	
	public string Text
	{
		get
		{
			return mText;
		}
		set
		{
			// Setting an equal value returns early and skips the rebuild.
			if (mText == value)
				return;
			mText = value;
			UpdateSpans();
			UpdateMesh();
		}
	}
	
	public Color BaseColor
	{
		get
		{
			return mBaseColor;
		}
		set
		{
			if (mBaseColor == value)
				return;
			mBaseColor = value;
			UpdateSpans();
			UpdateMesh();
		}
	}
	
	public string BaseFontStyle
	{
		get
		{
			return mBaseFontStyle;
		}
		set
		{
			if (mBaseFontStyle == value)
				return;
			mBaseFontStyle = value;
			mFont = null;
			UpdateSpans();
			UpdateMesh();
		}
	}
	
	public int BasePointSize
	{
		get
		{
			return mBasePointSize;
		}
		set
		{
			if (mBasePointSize == value)
				return;
			mBasePointSize = value;
			mFont = null;
			UpdateSpans();
			UpdateMesh();
		}
	}
	
	public void Awake()
	{
		// The font is still null here, so this only attaches components and leaves an empty mesh.
		// Text appears once a property setter runs UpdateSpans.
		UpdateMesh();
	}
	
	private void OnDestroy()
	{
		if (mMaterial != null)
			Destroy(mMaterial);
		mMaterial = null;
	}
	
	public void UpdateMesh()
	{
		mMeshFilter = FUtil.GetOrCreateComponent<MeshFilter>(gameObject);
		mMeshRenderer = FUtil.GetOrCreateComponent<MeshRenderer>(gameObject);
		
		if (mMesh == null)
		{
			mMesh = new Mesh();
			// Marked dynamic because the mesh is rewritten on every property change.
			mMesh.MarkDynamic();
		}
		
		mMeshFilter.sharedMesh = mMesh;
		// Cleared before any early return, so a missing font or empty layout leaves an empty mesh
		// rather than stale text.
		mMesh.Clear();
		
		if (Futile.Instance == null)
			return;
		
		if (mFont == null)
			return;
		
		bool dontSetTexture;
		FTextParams _TextParams = new FTextParams();
		List<FLetterQuadLine> lines = FTextBuilder.GetQuadInfoForText(mSpans, _TextParams, false, 1.0f, false, mFont, out dontSetTexture, false, 24, FontStyle.Normal);
		
		if (lines == null || lines.Count <= 0)
			return;
		
		int lineCount = lines.Count;
		
		// retrieve bounding box
		float xMinLocal = float.MaxValue;
    	float xMaxLocal = float.MinValue;
    	float yMinLocal = float.MaxValue;
    	float yMaxLocal = float.MinValue;

		for (int i = 0; i < lineCount; ++i)
		{
			FLetterQuadLine line = lines[i];
			xMinLocal = Math.Min(line.Bounds.xMin, xMinLocal);
			xMaxLocal = Math.Max(line.Bounds.xMax, xMaxLocal);
			yMinLocal = Math.Min(line.Bounds.yMin, yMinLocal);
			yMaxLocal = Math.Max(line.Bounds.yMax, yMaxLocal);
		}
	
		FMatrix _matrix = new FMatrix();
		
		// For example, a TargetHeight of 1 with a line height of 48 gives a scale of about 0.0208.
		float scale = this.TargetHeight / mFont.LineHeight;
		_matrix.SetScale(scale, scale);

		// Shifts by the scaled midpoint of the combined bounds so the text is centered on the
		// origin. For bounds x from 0 to 200 at scale 0.5, the shift is -50.
		_matrix.Translate(-scale * 0.5f * (xMinLocal + xMaxLocal), -scale * 0.5f * (yMinLocal + yMaxLocal));

		// Each group's arrays are appended here and the mesh is set once, so all non-empty groups
		// stay in the mesh.
		List<Vector3> meshVertices = new List<Vector3>();
		List<Color> meshColors = new List<Color>();
		List<Vector2> meshUv = new List<Vector2>();
		List<int> meshTriangles = new List<int>();

		for (int i = 0; i < lineCount; ++i)
		{
			FLetterQuadLine line = lines[i];
			
			line.CalculateVectors(0, 0, 1);
			
			for (int q = 0; q < line.LetterQuadGroups.Count; q++)
			{
				FLetterQuadGroup group = line.LetterQuadGroups[q];
				
				List<FLetterQuad> lineQuads = group.Quads;
				int lineQuadCount = lineQuads.Count;
				
				if (lineQuadCount <= 0)
					continue;

				Color color = group.Color;
				FAtlas atlas = group.Atlas;
				
				// Any earlier material is destroyed before the new one takes its place, so at most
				// one owned material exists.
				if (mMaterial != null)
					Destroy(mMaterial);
				Material mat = new Material(Shader.Find("DordeLin/IXTENORUnlitAlphaVertexColor"));
				mMaterial = mat;
				bool dontSetTexture2 = false;
				mat.mainTexture = atlas.GetOrLoadTexture(ref dontSetTexture2);
				mMeshRenderer.material = mat;
				
				// Four vertices per quad, so 5 glyphs give 20 vertices and 30 triangle indices.
				int vertexCount = lineQuadCount * 4;
				
				Vector3[] vertices = new Vector3[vertexCount];
				Vector2[] uv = new Vector2[vertexCount];
				Color[] colors = new Color[vertexCount];
				
				int v = 0;
				int q1 = v + 1;
				int q2 = v + 2;
				int q3 = v + 3;
				
				for (int j = 0; j < lineQuadCount; ++j)
				{
					FLetterQuad letterQuad = lineQuads[j];
					
					// Corners are written in the order top-left, top-right, bottom-right,
					// bottom-left, which the index pattern below relies on.
					_matrix.ApplyVector3FromLocalVector2(ref vertices[v], letterQuad.topLeft);
					_matrix.ApplyVector3FromLocalVector2(ref vertices[q1], letterQuad.topRight);
					_matrix.ApplyVector3FromLocalVector2(ref vertices[q2], letterQuad.bottomRight);
					_matrix.ApplyVector3FromLocalVector2(ref vertices[q3], letterQuad.bottomLeft);
					
					uv[v] = letterQuad.uvTopLeft;
					uv[q1] = letterQuad.uvTopRight;
					uv[q2] = letterQuad.uvBottomRight;
					uv[q3] = letterQuad.uvBottomLeft;
					
					colors[v] = color;
					colors[q1] = color;
					colors[q2] = color;
					colors[q3] = color;
					
					v += 4;
					q1 = v + 1;
					q2 = v + 2;
					q3 = v + 3;
				}
				
				List<int> triangles = new List<int>();
				
				for (int k = 0; k < lineQuadCount; ++k)
				{
					// Each quad becomes two triangles, 0-1-2 and 0-2-3, counted from the quad's
					// first vertex.
					triangles.Add(k * 4);
					triangles.Add(k * 4 + 1);
					triangles.Add(k * 4 + 2);
					
					triangles.Add(k * 4);
					triangles.Add(k * 4 + 2);
					triangles.Add(k * 4 + 3);
				}
				
				// Indices are offset by the vertices already collected. A group of 3 quads that
				// follows a group of 5 starts at vertex 20.
				int baseVertex = meshVertices.Count;
				meshVertices.AddRange(vertices);
				meshColors.AddRange(colors);
				meshUv.AddRange(uv);
				for (int k = 0; k < triangles.Count; ++k)
					meshTriangles.Add(baseVertex + triangles[k]);
			}
		}
		
		mMesh.vertices = meshVertices.ToArray();
		mMesh.colors = meshColors.ToArray();
		mMesh.uv = meshUv.ToArray();
		
		// Vertex, color and uv arrays are assigned first, so every triangle index refers to an
		// existing vertex.
		mMesh.SetTriangles(meshTriangles.ToArray(), 0);
	}
	
	protected void UpdateSpans()
	{
		if (Futile.Instance == null)
			return;
		
		// The font lookup stays cached until the style or size changes.
		if (mFont == null)
			mFont = Futile.AtlasManager.GetFontWithStyleAndSize(BaseFontStyle, BasePointSize);
		
		if (mFont == null)
			return;
		
		// Rebuilds exactly one span that carries the whole text, the font and the base color.
		mSpans.Clear();
		FTextSpanString baseSpan = new FTextSpanString();
		baseSpan.Text = mText;
		baseSpan.Font = mFont;
		baseSpan.Color = BaseColor;
		mSpans.Add(baseSpan);
	}
}
