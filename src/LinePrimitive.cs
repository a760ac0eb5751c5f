/*
 * Builds a flat ribbon mesh along the polyline in points, pushing each vertex lineWidth out on
 * both sides along the segment direction crossed with Vector3.back, with an optional arrow
 * triangle at the end. Start caches the MeshFilter and, only in play mode, builds through
 * BuildMeshFromPoints, FlattenPoints and BuildMeshForLine. Every builder fills the shared
 * meshVerts, meshTris and meshColors buffers, which FlattenPoints then copies into lineMesh. The
 * lookup methods map a 0..1 value to an x coordinate and sample the polyline there, scanning
 * segments in order, so they treat points as sorted by x. Gizmos draw the raw polyline.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class LinePrimitive : MonoBehaviour
{
    /// <summary>
    /// Arrow adds one triangle (3 vertices, 3 indices) at the tail of the ribbon's buffers; None
    /// adds nothing.
    /// </summary>
    public enum Cap
    {
        None,
        Arrow
    }

    public Cap endCap;
    /// <summary>
    /// When false, meshColors is neither allocated nor written and the mesh gets no vertex colors;
    /// when true each vertex pair gets one color per side.
    /// </summary>
    public bool assignMeshColors;

    /// <summary>
    /// Set only in Start, so FlattenPoints and BuildMeshFromPoints need Start to have run first.
    /// </summary>
    protected MeshFilter filter;
    /// <summary>
    /// Created lazily by FlattenPoints and reused with Clear afterwards.
    /// </summary>
    protected Mesh lineMesh;

    /// <summary>
    /// Used directly as mesh vertex positions, so they are in the object's local space; the ribbon
    /// builders read points[1], so they need at least two points.
    /// </summary>
    public Vector3[] points = new Vector3[0];
    /// <summary>
    /// Half the visible width: each side is offset by lineWidth, so the default 2 gives a ribbon 4
    /// units wide, and the arrow base spans 3 × lineWidth to each side.
    /// </summary>
    public float lineWidth = 2.0f;
    
    /// <summary>
    /// Scratch buffers the builders fill and FlattenPoints copies into lineMesh; their sizes follow
    /// the layout, e.g. 4 vertices and 6 indices per segment in BuildMeshForLine.
    /// </summary>
    protected Vector3[] meshVerts = new Vector3[0];
    protected int[] meshTris = new int[0];
    /// <summary>
    /// Only reallocated when assignMeshColors is set, so otherwise it keeps its previous length and
    /// is not copied into the mesh.
    /// </summary>
    protected Color[] meshColors = new Color[0];
   
	// Use this for initialization
	public void Start() 
    {
        if (filter == null)
        {
            filter = GetComponent<MeshFilter>();
        }

        // Dropping the reference makes FlattenPoints create a new Mesh rather than clear the
        // previous one.
        lineMesh = null;
        // With ExecuteInEditMode, Start also runs in the editor, but the mesh is only built in
        // play mode.
        if (Application.isPlaying)
        {
            BuildMeshFromPoints();
        }
	}

    /// <summary>
    /// Rebuilds lineMesh from points: reuse or create the mesh, clear it, fill the buffers with
    /// BuildMeshForLine, then copy them in and hand the mesh to the filter.
    /// </summary>
    public void FlattenPoints()
    {
        if (lineMesh == null)
        {
            lineMesh = new Mesh();
        }
        else
        {
            lineMesh.Clear();
        }

        // An empty array leaves lineMesh cleared and returns before the filter assignment below;
        // BuildMeshFromPoints assigns it afterwards.
        if( points.Length <= 0 )
        {
            return;
        }

        BuildMeshForLine();
        // Vertices go in before triangles because the mesh checks triangle indices against its
        // current vertex count; colors must match the vertex count too.
        lineMesh.vertices = meshVerts;
        if (assignMeshColors)
        {
            lineMesh.colors = meshColors;
        }
        lineMesh.triangles = meshTris;

        filter.mesh = lineMesh;
    }

    /// <summary>
    /// One arrow triangle needs three extra vertices.
    /// </summary>
    protected int GetNumVertsForCap()
    {
        return(endCap == Cap.Arrow ? 3 : 0);
    }

    /// <summary>
    /// Counts triangle indices, not triangles: one arrow triangle needs 3.
    /// </summary>
    protected int GetNumTrisForCap()
    {
        return (endCap == Cap.Arrow ? 3 : 0);
    }

    /// <summary>
    /// Matches the size BuildMeshForLine allocates: 4 vertices per segment plus the cap, e.g. 5
    /// points with an arrow gives 4 × 4 + 3 = 19.
    /// </summary>
    protected int GetTotalVertsForLine()
    {
        return ((points.Length - 1) * 4 + GetNumVertsForCap());
    }

    /// <summary>
    /// Six indices (two triangles) per segment plus the cap, e.g. 5 points with an arrow gives 4 ×
    /// 6 + 3 = 27.
    /// </summary>
    protected int GetTotalTrisForLine()
    {
        return ((points.Length - 1) * 6 + GetNumTrisForCap());
    }

    /// <summary>
    /// Vertex count after a fraction t of the segments, plus the cap, floored as a whole;
    /// Mathf.Lerp clamps t to 0..1. With 5 points and an arrow, t = 0.5 gives floor(2 × 4 + 3) =
    /// 11.
    /// </summary>
    protected int GetNumVertsForLineInterp( float t )
    {
        return (Mathf.FloorToInt(Mathf.Lerp(0f,(float)(points.Length-1), t)*4f + GetNumVertsForCap()));
    }

    public float GetMaxXValue()
    {
        // Starts from int.MinValue as a float, so an empty array returns -2147483648 rather than
        // throwing.
        float maxVal = int.MinValue;
        for( int i=0; i<points.Length; ++i )
        {
            maxVal = Mathf.Max(maxVal, points[i].x);
        }

        return(maxVal);
    }

    /// <summary>
    /// Returns the first i whose next point lies beyond x, i.e. the segment containing x when
    /// points rise in x: with x values 0, 2, 5, x = 3 gives 1, and x = 7 falls through to the last
    /// index, 2. An empty array returns -1.
    /// </summary>
    public int GetLargestIdxBefore( float x )
    {
        for( int i=0; i<points.Length-1; ++i )
        {
            if( x < points[i+1].x )
            {
                return(i);
            }
        }

        return( points.Length-1 );
    }

    /// <summary>
    /// Maps t, clamped to 0..1, onto 0..max x, e.g. t = 0.25 with max x 8 gives 2; the range starts
    /// at zero, not at points[0].x.
    /// </summary>
    public float InterpValueToPointX( float t )
    {
        return (Mathf.Clamp01(t) * GetMaxXValue());
    }

    /// <summary>
    /// Converts a 0..1 value to a position on the line through InterpValueToPointX and
    /// XValueToPoint.
    /// </summary>
    public Vector3 InterpValueToPoint( float t )
    {
        return (XValueToPoint(InterpValueToPointX(t)));
    }
    
    /// <summary>
    /// Clamps xValue to the largest x, takes the first segment whose end x reaches it and
    /// interpolates linearly: between (0,0) and (4,2), x = 1 gives fraction 0.25 and point (1,0.5).
    /// A value below points[0].x gives a negative fraction and lands behind the first point.
    /// </summary>
    public Vector3 XValueToPoint(float xValue)
    {
        for (int i = 0; i < points.Length - 1; ++i)
        {
            if (points[i + 1].x >= Mathf.Min(xValue, GetMaxXValue()))
            {
                // interpolate
                Vector3 diff = (points[i + 1] - points[i]) * ((Mathf.Min(xValue, GetMaxXValue()) - points[i].x) / (points[i + 1].x - points[i].x));
                return (points[i] + diff);
            }
        }

        // Reached when no segment end reaches the clamped value, which includes arrays with fewer
        // than two points; the caller then gets Vector3.zero.
        GameStateManager.LogError("Unable to find point at X == " + xValue, null);
        return (Vector3.zero);
    }

    /// <summary>
    /// Inverse of InterpValueToPointX: x / max x clamped to 0..1, e.g. 2 with max x 8 gives 0.25; a
    /// max x of zero or below returns 1, which also avoids dividing by zero.
    /// </summary>
    public float GetInterpolatedValue(float x)
    {
        float maxX = GetMaxXValue();
        return((maxX > 0f) ? Mathf.Clamp01(x / maxX) : 1f);
    }

    /// <summary>
    /// Unit perpendicular of the segment leaving idx, turned so +X maps to +Y (Cross((1,0,0), back)
    /// = (0,1,0)); the last index, or any larger one, uses the final segment.
    /// </summary>
    public Vector3 GetPerpAtPoint( int idx )
    {
        if (points.Length < 2)
        {
            // should really not be a line...
            return (Vector3.up);
        }

        if( idx < points.Length-1 )
        {
            return (Vector3.Cross((points[idx + 1] - points[idx]).normalized, Vector3.back));
        }

        return (Vector3.Cross((points[points.Length - 1] - points[points.Length - 2]).normalized, Vector3.back));
    }

    /// <summary>
    /// Sizes the buffers for BuildMeshForLineInterp, which writes into them without allocating;
    /// call it first whenever points, endCap or assignMeshColors change.
    /// </summary>
    protected void InstantiateMeshForLine()
    {
        meshVerts = new Vector3[GetTotalVertsForLine()];
        meshTris = new int[GetTotalTrisForLine()];
        if (assignMeshColors)
        {
            meshColors = new Color[meshVerts.Length];
        }
    }

    /// <summary>
    /// Same ribbon, mitred joints and arrow as BuildMeshForLine, but fills the existing buffers
    /// instead of allocating them.
    /// </summary>
    protected void BuildMeshForLineInterp( float t )
    {
        // Each vertex pair gets color0 on the +perp side and color1 on the -perp side; the arrow
        // uses color0 throughout.
        Color color0 = Color.red;
        Color color1 = Color.black;

        // With two or more points this equals the first segment's perpendicular.
        Vector3 perp = GetPerpAtPoint(0);

        meshVerts[0] = points[0] + perp * lineWidth;
        meshVerts[1] = points[0] - perp * lineWidth;
        if (assignMeshColors)
        {
            meshColors[0] = color0;
            meshColors[1] = color1;
        }

        Vector3 vert0 = new Vector3();
        Vector3 vert1 = new Vector3();
        Vector3 vert2 = new Vector3();
        Vector3 vert3 = new Vector3();

        Vector3 lastDir = new Vector3();
        Vector3 nextDir = new Vector3();

        bool slopesUp = false;
        // Interior joints are mitred exactly as in BuildMeshForLine.
        for (int i = 1; i < points.Length - 1; i++)
        {
            Vector3 newPoint = points[i] + perp * lineWidth;
            Vector3 newPoint2 = points[i] - perp * lineWidth;

            slopesUp = points[i].y > points[i - 1].y;
            if (slopesUp)
            {
                vert0 = (newPoint.y < newPoint2.y) ? newPoint : newPoint2;
                vert1 = (newPoint.y >= newPoint2.y) ? newPoint : newPoint2;
            }
            else
            {
                vert0 = (newPoint.y > newPoint2.y) ? newPoint : newPoint2;
                vert1 = (newPoint.y <= newPoint2.y) ? newPoint : newPoint2;
            }
            
            lastDir = (points[i] - points[i - 1]).normalized;
            perp = Vector3.Cross((points[i + 1] - points[i]).normalized, Vector3.back);
            Vector3 newPoint3 = points[i] + perp * lineWidth;
            Vector3 newPoint4 = points[i] - perp * lineWidth;

            if (slopesUp)
            {
                vert2 = (newPoint3.y < newPoint4.y) ? newPoint3 : newPoint4;
                vert3 = (newPoint3.y >= newPoint4.y) ? newPoint3 : newPoint4;
            }
            else
            {
                vert2 = (newPoint3.y > newPoint4.y) ? newPoint3 : newPoint4;
                vert3 = (newPoint3.y <= newPoint4.y) ? newPoint3 : newPoint4;
            }

            nextDir = (points[i] - points[i + 1]).normalized;

            // fit points at the same y-level as the original points
            Vector3 distVec = (vert1 - vert3);
            float offset1 = 0f;
            if (!Mathf.Approximately(lastDir.y * nextDir.x, lastDir.x * nextDir.y))
            {
                offset1 = ((distVec.x * nextDir.y - distVec.y * nextDir.x)) / (lastDir.y * nextDir.x - lastDir.x * nextDir.y);
            }
            
            distVec = (vert0 - vert2);
            float offset2 = 0f;
            if (!Mathf.Approximately(lastDir.y * nextDir.x, lastDir.x * nextDir.y))
            {
                offset2 = ((distVec.x * nextDir.y - distVec.y * nextDir.x)) / (lastDir.y * nextDir.x - lastDir.x * nextDir.y);
            }

            if (slopesUp && newPoint.y > newPoint2.y)
            {
                newPoint = offset1 * lastDir + newPoint;
                newPoint2 = offset2 * lastDir + newPoint2;
            }
            else
            {
                newPoint = offset2 * lastDir + newPoint;
                newPoint2 = offset1 * lastDir + newPoint2;
            }

            meshVerts[i * 4 - 2] = newPoint;
            meshVerts[i * 4 - 1] = newPoint2;

            meshTris[(i - 1) * 6] = (i - 1) * 4 + 2;
            meshTris[(i - 1) * 6 + 1] = (i - 1) * 4 + 1;
            meshTris[(i - 1) * 6 + 2] = (i - 1) * 4;
            meshTris[(i - 1) * 6 + 3] = (i - 1) * 4 + 1;
            meshTris[(i - 1) * 6 + 4] = (i - 1) * 4 + 2;
            meshTris[(i - 1) * 6 + 5] = (i - 1) * 4 + 3;
            
            if (assignMeshColors)
            {
                meshColors[i * 4 - 2] = color0;
                meshColors[i * 4 - 1] = color1;
            }

            meshVerts[i * 4] = newPoint;
            meshVerts[i * 4 + 1] = newPoint2;

            if (assignMeshColors)
            {
                meshColors[i * 4] = color0;
                meshColors[i * 4 + 1] = color1;
            }
        }
        // Closing pair and last-segment triangles, shifted back past the three arrow slots when
        // endCap is Arrow.
        perp = Vector3.Cross((points[points.Length - 1] - points[points.Length - 2]).normalized, Vector3.back);
        meshVerts[meshVerts.Length - 2 - (endCap == Cap.Arrow ? 3 : 0)] = points[points.Length - 1] + perp * lineWidth;
        meshVerts[meshVerts.Length - 1 - (endCap == Cap.Arrow ? 3 : 0)] = points[points.Length - 1] - perp * lineWidth;
        if (assignMeshColors)
        {
            meshColors[meshVerts.Length - 2 - (endCap == Cap.Arrow ? 3 : 0)] = color0;
            meshColors[meshVerts.Length - 1 - (endCap == Cap.Arrow ? 3 : 0)] = color1;
        }

        meshTris[meshTris.Length - 6 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0) + 2;
        meshTris[meshTris.Length - 6 + 1 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0) + 1;
        meshTris[meshTris.Length - 6 + 2 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0);
        meshTris[meshTris.Length - 6 + 3 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0) + 1;
        meshTris[meshTris.Length - 6 + 4 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0) + 2;
        meshTris[meshTris.Length - 6 + 5 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0) + 3;

        // Arrow base 3 × lineWidth each side of the last point, tip 3 × lineWidth beyond it along
        // the final direction.
        if (endCap == Cap.Arrow)
        {
            // arrow head
            meshVerts[meshVerts.Length - 3] = points[points.Length - 1] + perp * 3.0f * lineWidth;
            meshVerts[meshVerts.Length - 2] = points[points.Length - 1] - perp * 3.0f * lineWidth;
            meshVerts[meshVerts.Length - 1] = points[points.Length - 1] + (points[points.Length - 1] - points[points.Length - 2]).normalized * lineWidth * 3.0f;

            meshTris[meshTris.Length - 3] = meshVerts.Length - 1;
            meshTris[meshTris.Length - 2] = meshVerts.Length - 2;
            meshTris[meshTris.Length - 1] = meshVerts.Length - 3;

            if (assignMeshColors)
            {
                meshColors[meshVerts.Length - 3] = color0;
                meshColors[meshVerts.Length - 2] = color0;
                meshColors[meshVerts.Length - 1] = color0;
            }
        }
    }
    
    /// <summary>
    /// Allocates the buffers and builds 4 vertices per segment: segment k uses 4k and 4k+1 at its
    /// start and 4k+2 and 4k+3 at its end, with triangles (4k+2, 4k+1, 4k) and (4k+1, 4k+2, 4k+3).
    /// At interior points the end pair of one segment and the start pair of the next get the same
    /// mitred positions, so the joints close.
    /// </summary>
    protected void BuildMeshForLine()
    {
        // With 3 points and no cap this is 8 vertices and 12 indices; Arrow adds 3 of each at the
        // tail of both arrays.
        meshVerts = new Vector3[(points.Length - 1) * 4 + (endCap == Cap.Arrow ? 3 : 0)];
        meshTris = new int[(points.Length - 1) * 6 + (endCap == Cap.Arrow ? 3 : 0)];
        if (assignMeshColors)
        {
            meshColors = new Color[meshVerts.Length];
        }

        Color color0 = Color.red;
        Color color1 = Color.black;

        // Reads points[1], so at least two points are required here.
        Vector3 perp = Vector3.Cross((points[1] - points[0]).normalized, Vector3.back);

        meshVerts[0] = points[0] + perp * lineWidth;
        meshVerts[1] = points[0] - perp * lineWidth;
        if (assignMeshColors)
        {
            meshColors[0] = color0;
            meshColors[1] = color1;
        }
        
        Vector3 vert0 = new Vector3();
        Vector3 vert1 = new Vector3();
        Vector3 vert2 = new Vector3();
        Vector3 vert3 = new Vector3();

        Vector3 lastDir = new Vector3();
        Vector3 nextDir = new Vector3();

        bool slopesUp = false;
        // perp enters each pass as the incoming segment's perpendicular and is replaced by the
        // outgoing one inside the loop, so the next pass sees it as incoming; only interior points
        // are visited.
        for (int i = 1; i < points.Length - 1; i++)
        {
            Vector3 newPoint = points[i] + perp * lineWidth;
            Vector3 newPoint2 = points[i] - perp * lineWidth;

            // The two offsets are ordered by y, reversed when the segment does not rise, so
            // vert0/vert2 and vert1/vert3 pair a side of the incoming edge with a side of the
            // outgoing edge.
            slopesUp = points[i].y > points[i - 1].y;
            if (slopesUp)
            {
                vert0 = (newPoint.y < newPoint2.y) ? newPoint : newPoint2;
                vert1 = (newPoint.y >= newPoint2.y) ? newPoint : newPoint2;
            }
            else
            {
                vert0 = (newPoint.y > newPoint2.y) ? newPoint : newPoint2;
                vert1 = (newPoint.y <= newPoint2.y) ? newPoint : newPoint2;
            }

            lastDir = (points[i] - points[i - 1]).normalized;
            perp = Vector3.Cross((points[i + 1] - points[i]).normalized, Vector3.back);
            Vector3 newPoint3 = points[i] + perp * lineWidth;
            Vector3 newPoint4 = points[i] - perp * lineWidth;

            if (slopesUp)
            {
                vert2 = (newPoint3.y < newPoint4.y) ? newPoint3 : newPoint4;
                vert3 = (newPoint3.y >= newPoint4.y) ? newPoint3 : newPoint4;
            }
            else
            {
                vert2 = (newPoint3.y > newPoint4.y) ? newPoint3 : newPoint4;
                vert3 = (newPoint3.y <= newPoint4.y) ? newPoint3 : newPoint4;
            }

            // Points back along the outgoing segment; only its line matters for the intersection
            // below.
            nextDir = (points[i] - points[i + 1]).normalized;

            // fit points at the same y-level as the original points
            Vector3 distVec = (vert1 - vert3);
            // offset1 moves vert1 along lastDir until it meets the line through vert3 along
            // nextDir: solving vert1 + t·lastDir = vert3 + s·nextDir with 2D cross products gives
            // this t. The Approximately check skips parallel segments, where the denominator is
            // about zero and no shift is needed.
            float offset1 = 0f;
            if (!Mathf.Approximately(lastDir.y * nextDir.x, lastDir.x * nextDir.y))
            {
                offset1 = ((distVec.x * nextDir.y - distVec.y * nextDir.x)) / (lastDir.y * nextDir.x - lastDir.x * nextDir.y);
            }
            
            // Same intersection for the other side, moving vert0 onto the line through vert2.
            distVec = (vert0 - vert2);
            float offset2 = 0f;
            if (!Mathf.Approximately(lastDir.y * nextDir.x, lastDir.x * nextDir.y))
            {
                offset2 = ((distVec.x * nextDir.y - distVec.y * nextDir.x)) / (lastDir.y * nextDir.x - lastDir.x * nextDir.y);
            }

            // Picks which offset each side gets from the slope and from which offset point is
            // higher, following the y-ordered pairing above.
            if (slopesUp && newPoint.y > newPoint2.y)
            {
                newPoint = offset1 * lastDir + newPoint;
                newPoint2 = offset2 * lastDir + newPoint2;
            }
            else
            {
                newPoint = offset2 * lastDir + newPoint;
                newPoint2 = offset1 * lastDir + newPoint2;
            }

            // End pair of segment i-1; that segment's triangles are written here because its end
            // is only known now.
            meshVerts[i * 4 - 2] = newPoint;
            meshVerts[i * 4 - 1] = newPoint2;

            meshTris[(i - 1) * 6] = (i - 1) * 4 + 2;
            meshTris[(i - 1) * 6 + 1] = (i - 1) * 4 + 1;
            meshTris[(i - 1) * 6 + 2] = (i - 1) * 4;
            meshTris[(i - 1) * 6 + 3] = (i - 1) * 4 + 1;
            meshTris[(i - 1) * 6 + 4] = (i - 1) * 4 + 2;
            meshTris[(i - 1) * 6 + 5] = (i - 1) * 4 + 3;

            if (assignMeshColors)
            {
                meshColors[i * 4 - 2] = color0;
                meshColors[i * 4 - 1] = color1;
            }

            // Start pair of segment i, at the same mitred positions as the end pair above.
            meshVerts[i * 4] = newPoint;
            meshVerts[i * 4 + 1] = newPoint2;

            if (assignMeshColors)
            {
                meshColors[i * 4] = color0;
                meshColors[i * 4 + 1] = color1;
            }
        }
        // The last pair uses the final segment's plain perpendicular; subtracting the cap keeps
        // the three arrow vertices at the very end of the buffer.
        perp = Vector3.Cross((points[points.Length - 1] - points[points.Length - 2]).normalized, Vector3.back);
        meshVerts[meshVerts.Length - 2 - (endCap == Cap.Arrow ? 3 : 0)] = points[points.Length - 1] + perp * lineWidth;
        meshVerts[meshVerts.Length - 1 - (endCap == Cap.Arrow ? 3 : 0)] = points[points.Length - 1] - perp * lineWidth;
        if (assignMeshColors)
        {
            meshColors[meshVerts.Length - 2 - (endCap == Cap.Arrow ? 3 : 0)] = color0;
            meshColors[meshVerts.Length - 1 - (endCap == Cap.Arrow ? 3 : 0)] = color1;
        }

        // Triangles of the last segment, which the loop never writes: with 3 points and no cap its
        // base is 8 - 4 = 4, giving (6,5,4) and (5,6,7) at indices 6..11.
        meshTris[meshTris.Length - 6 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0) + 2;
        meshTris[meshTris.Length - 6 + 1 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0) + 1;
        meshTris[meshTris.Length - 6 + 2 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0);
        meshTris[meshTris.Length - 6 + 3 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0) + 1;
        meshTris[meshTris.Length - 6 + 4 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0) + 2;
        meshTris[meshTris.Length - 6 + 5 - (endCap == Cap.Arrow ? 3 : 0)] = meshVerts.Length - 4 - (endCap == Cap.Arrow ? 3 : 0) + 3;

        // Arrow base 3 × lineWidth each side of the last point, tip 3 × lineWidth beyond it along
        // the final direction.
        if (endCap == Cap.Arrow)
        {
            // arrow head
            meshVerts[meshVerts.Length - 3] = points[points.Length - 1] + perp * 3.0f * lineWidth;
            meshVerts[meshVerts.Length - 2] = points[points.Length - 1] - perp * 3.0f * lineWidth;
            meshVerts[meshVerts.Length - 1] = points[points.Length - 1] + (points[points.Length - 1] - points[points.Length - 2]).normalized * lineWidth * 3.0f;

            // Tip, minus side, plus side: wound in the same direction as the ribbon triangles.
            meshTris[meshTris.Length - 3] = meshVerts.Length - 1;
            meshTris[meshTris.Length - 2] = meshVerts.Length - 2;
            meshTris[meshTris.Length - 1] = meshVerts.Length - 3;

            if (assignMeshColors)
            {
                meshColors[meshVerts.Length - 3] = color0;
                meshColors[meshVerts.Length - 2] = color0;
                meshColors[meshVerts.Length - 1] = color0;
            }
        }
    }
    
    /// <summary>
    /// Same 4-per-segment layout with no mitring: each quad uses only its own segment's
    /// perpendicular, so at bends neighbouring quads overlap on one side and leave a wedge open on
    /// the other. No cap is built, whatever endCap says.
    /// </summary>
    protected void BuildMeshForLineOverlappedCorners()
    {
        meshVerts = new Vector3[(points.Length - 1) * 4];
        meshTris = new int[(points.Length - 1) * 6];
        if (assignMeshColors)
        {
            meshColors = new Color[meshVerts.Length];
        }

        Color color0 = Color.green;
        Color color1 = Color.red;

        Vector3 perp = Vector3.Cross((points[1] - points[0]).normalized, Vector3.back);

        meshVerts[0] = points[0] + perp * lineWidth;
        meshVerts[1] = points[0] - perp * lineWidth;
        if (assignMeshColors)
        {
            meshColors[0] = color0;
            meshColors[1] = color1;
        }

        // Before perp is updated, the end pair of segment i-1 uses that segment's perpendicular;
        // after it, the start pair of segment i uses the next one.
        for (int i = 1; i < points.Length - 1; i++)
        {
            meshVerts[i * 4 - 2] = points[i] + perp * lineWidth;
            meshVerts[i * 4 - 1] = points[i] - perp * lineWidth;

            meshTris[(i - 1) * 6] = (i - 1) * 4 + 2;
            meshTris[(i - 1) * 6 + 1] = (i - 1) * 4 + 1;
            meshTris[(i - 1) * 6 + 2] = (i - 1) * 4;
            meshTris[(i - 1) * 6 + 3] = (i - 1) * 4 + 1;
            meshTris[(i - 1) * 6 + 4] = (i - 1) * 4 + 2;
            meshTris[(i - 1) * 6 + 5] = (i - 1) * 4 + 3;

            perp = Vector3.Cross((points[i + 1] - points[i]).normalized, Vector3.back);
            meshVerts[i * 4] = points[i] + perp * lineWidth;
            meshVerts[i * 4 + 1] = points[i] - perp * lineWidth;

            if (assignMeshColors)
            {
                meshColors[i * 4 - 2] = color0;
                meshColors[i * 4 - 1] = color1;
                meshColors[i * 4] = color0;
                meshColors[i * 4 + 1] = color1;
            }
        }
        perp = Vector3.Cross((points[points.Length - 1] - points[points.Length - 2]).normalized, Vector3.back);
        meshVerts[meshVerts.Length - 2] = points[points.Length - 1] + perp * lineWidth;
        meshVerts[meshVerts.Length - 1] = points[points.Length - 1] - perp * lineWidth;
        if (assignMeshColors)
        {
            meshColors[meshVerts.Length - 2] = color0;
            meshColors[meshVerts.Length - 1] = color1;
        }

        meshTris[meshTris.Length - 6] = meshVerts.Length - 4 + 2;
        meshTris[meshTris.Length - 6 + 1] = meshVerts.Length - 4 + 1;
        meshTris[meshTris.Length - 6 + 2] = meshVerts.Length - 4;
        meshTris[meshTris.Length - 6 + 3] = meshVerts.Length - 4 + 1;
        meshTris[meshTris.Length - 6 + 4] = meshVerts.Length - 4 + 2;
        meshTris[meshTris.Length - 6 + 5] = meshVerts.Length - 4 + 3;
    }
    
    /// <summary>
    /// Shares one vertex pair per point, so n points give 2n vertices and segment k uses vertices
    /// 2k..2k+3; the two ends are offset along their segment's perpendicular.
    /// </summary>
    protected void BuildMeshForLineVertPerp()
    {
        meshVerts = new Vector3[points.Length * 2];
        meshTris = new int[(points.Length - 1) * 6];
        if (assignMeshColors)
        {
            meshColors = new Color[meshVerts.Length];
        }

        Color color0 = Color.black;
        Color color1 = Color.red;
        
        Vector3 perp = Vector3.Cross((points[1] - points[0]).normalized, Vector3.back);
        meshVerts[0] = points[0] + perp * lineWidth;
        meshVerts[1] = points[0] - perp * lineWidth;
        if (assignMeshColors)
        {
            meshColors[0] = color0;
            meshColors[1] = color1;
        }

        // Interior pairs are offset straight up and down, ignoring segment direction, so steeper
        // segments come out thinner.
        perp = Vector3.up;
        for (int i = 1; i < points.Length - 1; i++)
        {
            meshVerts[i * 2] = points[i] + perp * lineWidth;
            meshVerts[i * 2 + 1] = points[i] - perp * lineWidth;
            if (assignMeshColors)
            {
                meshColors[i * 2] = color0;
                meshColors[i * 2 + 1] = color1;
            }

            meshTris[(i - 1) * 6] = (i - 1) * 2 + 2;
            meshTris[(i - 1) * 6 + 1] = (i - 1) * 2 + 1;
            meshTris[(i - 1) * 6 + 2] = (i - 1) * 2;
            meshTris[(i - 1) * 6 + 3] = (i - 1) * 2 + 1;
            meshTris[(i - 1) * 6 + 4] = (i - 1) * 2 + 2;
            meshTris[(i - 1) * 6 + 5] = (i - 1) * 2 + 3;
        }
        perp = Vector3.Cross((points[points.Length - 1] - points[points.Length - 2]).normalized, Vector3.back);
        meshVerts[meshVerts.Length - 2] = points[points.Length - 1] + perp * lineWidth;
        meshVerts[meshVerts.Length - 1] = points[points.Length - 1] - perp * lineWidth;
        if (assignMeshColors)
        {
            meshColors[meshVerts.Length - 2] = color0;
            meshColors[meshVerts.Length - 1] = color1;
        }

        // Last segment's triangles: with 3 points the base is 6 - 4 = 2, giving (4,3,2) and
        // (3,4,5).
        meshTris[meshTris.Length - 6] = meshVerts.Length - 4 + 2;
        meshTris[meshTris.Length - 6 + 1] = meshVerts.Length - 4 + 1;
        meshTris[meshTris.Length - 6 + 2] = meshVerts.Length - 4;
        meshTris[meshTris.Length - 6 + 3] = meshVerts.Length - 4 + 1;
        meshTris[meshTris.Length - 6 + 4] = meshVerts.Length - 4 + 2;
        meshTris[meshTris.Length - 6 + 5] = meshVerts.Length - 4 + 3;
    }
 
    /// <summary>
    /// FlattenPoints already assigns the mesh when there are points; this second assignment also
    /// hands the filter the cleared mesh when points is empty.
    /// </summary>
    public void BuildMeshFromPoints()
    {
        FlattenPoints();
        filter.mesh = lineMesh;
    }

    /// <summary>
    /// Draws the raw polyline in yellow while the object is selected.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (points.Length <= 0)
        {
            return;
        }

        Gizmos.color = Color.yellow;
        Vector3 lastPoint = points[0];
        for (int i = 1; i < points.Length; i++)
        {
            Gizmos.DrawLine(lastPoint, points[i]);
            lastPoint = points[i];
        }
    }

    /// <summary>
    /// Draws the raw polyline in red whether or not the object is selected.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (points.Length <= 0)
        {
            return;
        }

        Gizmos.color = Color.red;
        Vector3 lastPoint = points[0];
        for (int i = 1; i < points.Length; i++)
        {
            Gizmos.DrawLine(lastPoint, points[i]);
            lastPoint = points[i];
        }
    }

}
