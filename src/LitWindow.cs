/*
 * Draws a beam mesh through a rectangular window, pushed out along rays from a light position, and
 * fades and tints the window with the game clock. Each frame Update first asks IsCovered whether
 * any level grid cell in the window's range has renderables, and if so it hides the beam and
 * window sprites. Otherwise it rebuilds the mesh from LightPos, sets the material's _Alpha from
 * GetLightIntensity and lerps the tint through night, sunset and daylight colors.
 * OnGameStateChanged copies the per-level position and cell range at pre-game. Start must run
 * first, because it creates the mesh with its fixed triangles and UVs.
 */
using UnityEngine;

public class LitWindow : MonoBehaviour
{
    /// <summary>
    /// pos is a world position for the window; the four ints are an inclusive cell range scanned by
    /// IsCovered.
    /// </summary>
    [System.Serializable]
    public class RectBoundaries
    {
        public Vector2 pos;
        public int minX;
        public int minY;
        public int maxX;
        public int maxY;
    }

    protected Mesh newMesh;
    public MeshFilter lightMesh;
    protected MeshRenderer lightRend;
    public SpriteRenderer windowSprite, tintables, paneSprite;
    public SunTrajectory sun;
    public float angle = 0;
    public RectBoundaries bakeryBounds, groceryBounds, convenienceBounds, breweryBounds;

    /// <summary>
    /// Until OnGameStateChanged copies bounds, the range is cells 0 to 1 on each axis, a 2x2 block.
    /// </summary>
    protected int minX, minY;

    public Vector3 offset = new Vector3(0, 0, 0);
    public Vector3 dimensions = new Vector3(1, 1, 1);
    /// <summary>
    /// Start reallocates all three arrays; the triangle array becomes 12 entries, for four
    /// triangles.
    /// </summary>
    protected Vector3[] verts = new Vector3[6];
    protected int[] indices = new int[4];
    protected Vector2[] uvs = new Vector2[6];

    public Color daylightColor = Color.yellow;
    public Color sunsetColor = Color.red;
    public Color nightColor = Color.blue;
    public float lightDistance = 5f;
    [Range(0f, 1f)]
    public float sundownTime = 0.2f; // Percentage of time during which the sun will go down
    protected int maxX = 1, maxY = 1;

    /// <summary>
    /// GetCorners writes at most two entries here, which UpdateMesh reads as the outline corners.
    /// </summary>
    private LightOrientation[] cachedTargets = new LightOrientation[2];

    /// <summary>
    /// Distance from the light to the far vertices, measured along each ray from the light; it is
    /// not added past the window.
    /// </summary>
    public float extrude = 50f;

    /// <summary>
    /// Covered when any cell in the inclusive range has renderables. Without a LevelBuilder the
    /// window always counts as uncovered.
    /// </summary>
    public bool IsCovered()
    {
        if (LevelBuilder.Get())
        {
            for (var y = minY; y <= maxY; ++y)
            {
                for (var x = minX; x <= maxX; ++x)
                {
                    
                    var cell = LevelBuilder.Get().GetCell(x, y);
                    if(cell != null && cell.HasRenderables())
                        return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// With a sun, its position is taken into this object's local space. Otherwise angle is in
    /// degrees from +x around z; for example, angle 90 puts the light lightDistance above offset.
    /// </summary>
    public Vector3 LightPos
    {
        get
        {
            if (sun != null)
                return transform.InverseTransformPoint(sun.GetSunPos());
            return offset + Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.right * lightDistance;
        }
    }

    public float GetLightIntensity()
    {
        // During play or results, or once time is used up, the alpha is lerp(1, 0.2, lamps) *
        // clamp01(TimeRemainingVisual - sundownTime). Example: 0.7 remaining, sundown 0.2, lamps 0
        // gives 0.5. It reaches 0 once remaining time is at or below sundownTime. Brighter lamps
        // dim the window.
        if (GameStateManager.IsInGameRunning() || (GameStateManager.IsInGameResults()) || GameStateManager.Get().TimeExhausted >= GameStateManager.Get().MaxTime )
        {
            float result = Mathf.Clamp01(GameStateManager.Get().TimeRemainingVisual - sundownTime);

            float lightIntensity = Mathf.Lerp(1f, .2f, GameStateManager.Get().TotalLampIntensity());

            return Mathf.Lerp(0f, lightIntensity, result);
        }
        return 1f;
    }

    /// <summary>
    /// Bit flags for the sides of the window rectangle. North and South are never both set, and
    /// neither are East and West.
    /// </summary>
    [System.Flags]
    protected enum LightOrientation
    {
        North = (1 << 0),
        East = (1 << 1),
        South = (1 << 2),
        West = (1 << 3)
    }

    /// <summary>
    /// Which sides of the rectangle centred on offset the light lies beyond. It is 0 when the light
    /// is inside the rectangle on both axes.
    /// </summary>
    LightOrientation orientation
    {
        get
        {
            LightOrientation orient = 0;
            if (LightPos.y > offset.y + dimensions.y / 2)
            {
                orient |= LightOrientation.North;
            }
            else if (LightPos.y < offset.y - dimensions.y / 2)
            {
                orient |= LightOrientation.South;
            }

            if (LightPos.x > offset.x + dimensions.x / 2)
            {
                orient |= LightOrientation.East;
            }
            else if (LightPos.x < offset.x - dimensions.x / 2)
            {
                orient |= LightOrientation.West;
            }

            return orient;
        }
    }


    /// <summary>
    /// Starts at the centre and moves half a dimension for each flag, so a pair such as North|East
    /// gives that corner.
    /// </summary>
    Vector3 GetCorner(LightOrientation orient)
    {
        Vector3 corner = offset;

        if ((orient & LightOrientation.North) != 0)
        {
            corner.y += dimensions.y / 2;
        }

        if ((orient & LightOrientation.South) != 0)
        {
            corner.y -= dimensions.y / 2;
        }

        if ((orient & LightOrientation.East) != 0)
        {
            corner.x += dimensions.x / 2;
        }

        if ((orient & LightOrientation.West) != 0)
        {
            corner.x -= dimensions.x / 2;
        }

        return corner;
    }

    /// <summary>
    /// Picks each corner pair that shares a flag with the light side but is not equal to it. Light
    /// to the North gives NE and NW; light to the North|East gives ES and NW, the two corners of
    /// the outline. One or two flags always give exactly two picks; 0 gives none and leaves the
    /// previous entries in place.
    /// </summary>
    void GetCorners(ref LightOrientation[] targets)
    {

        LightOrientation orient = orientation;
        int arrayPos = 0;
        // NE
        if (((orient & (LightOrientation.North | LightOrientation.East)) != 0) &&
            ((orient ^ (LightOrientation.North | LightOrientation.East)) != 0))
        {
            targets[arrayPos++] = LightOrientation.North | LightOrientation.East;
        }
        // ES
        if (((orient & (LightOrientation.East | LightOrientation.South)) != 0) &&
            ((orient ^ (LightOrientation.East | LightOrientation.South)) != 0))
        {
            targets[arrayPos++] = LightOrientation.East | LightOrientation.South;
        }
        // SW
        if (((orient & (LightOrientation.South | LightOrientation.West)) != 0) &&
            ((orient ^ (LightOrientation.South | LightOrientation.West)) != 0))
        {
            targets[arrayPos++] = LightOrientation.South | LightOrientation.West;
        }
        // NW
        if (((orient & (LightOrientation.North | LightOrientation.West)) != 0) &&
            ((orient ^ (LightOrientation.North | LightOrientation.West)) != 0))
        {
            targets[arrayPos++] = LightOrientation.North | LightOrientation.West;
        }
    }

    /// <summary>
    /// Point on the window facing away from the light: the midpoint of the far edge for one flag,
    /// or the far corner for two.
    /// </summary>
    Vector3 GetOpposite()
    {
        LightOrientation orient = orientation;
        Vector3 opp = offset;
        if ((orient & LightOrientation.North) != 0)
        {
            opp.y -= dimensions.y / 2;
        }
        else if ((orient & LightOrientation.South) != 0)
        {
            opp.y += dimensions.y / 2;
        }

        if ((orient & LightOrientation.East) != 0)
        {
            opp.x -= dimensions.x / 2;
        }
        else if ((orient & LightOrientation.West) != 0)
        {
            opp.x += dimensions.x / 2;
        }

        return opp;
    }

    void Start()
    {
        newMesh = new Mesh();

        verts = new Vector3[6];
        uvs = new Vector2[6];
        indices = new int[4 * 3];

        uvs[0] = new Vector2(.5f, 0f);
        uvs[1] = new Vector2(0f, 0f);
        uvs[2] = new Vector2(1f, 0f);
        uvs[3] = new Vector2(.5f, 1f);
        uvs[4] = new Vector2(0f, 1f);
        uvs[5] = new Vector2(1f, 1f);

        // Triangles (0,1,4), (4,3,0), (0,5,2), (3,5,0) form two quads that share the edge from
        // vertex 0 to 3. The UV v runs from 0 at the window to 1 at the extruded end.
        int i = 0;
        indices[i++] = 0;
        indices[i++] = 1;
        indices[i++] = 4;
        indices[i++] = 4;
        indices[i++] = 3;
        indices[i++] = 0;
        indices[i++] = 0;
        indices[i++] = 5;
        indices[i++] = 2;
        indices[i++] = 3;
        indices[i++] = 5;
        indices[i++] = 0;

        // Vertices are assigned before triangles because Unity rejects triangle indices beyond the
        // current vertex count.
        UpdateMesh();

        newMesh.triangles = indices;
        newMesh.uv = uvs;

        if (lightMesh)
        {
            lightMesh.mesh = newMesh;
            lightRend = lightMesh.GetComponent<MeshRenderer>();
        }

        GameStateManager.RegisterOnGameStateChangeCallback(OnGameStateChanged);
    }

    public void OnGameStateChanged()
    {
        // Acts only on entering pre-game. A None world keeps the previous bounds, and an unknown
        // world logs the error and keeps them too.
        if (GameStateManager.IsInPreGame())
        {
            RectBoundaries srcBounds = null;
            switch (GameStateManager.Get().LevelWorld)
            {
                case GameStateManager.LevelWorldEnum.Bakery:
                    srcBounds = bakeryBounds;
                    break;
                case GameStateManager.LevelWorldEnum.Grocery:
                    srcBounds = groceryBounds;
                    break;
                case GameStateManager.LevelWorldEnum.Convenience:
                    srcBounds = convenienceBounds;
                    break;
                case GameStateManager.LevelWorldEnum.Brewery:
                    srcBounds = breweryBounds;
                    break;
                case GameStateManager.LevelWorldEnum.None:
                    {
                        return;
                    }
                default:
                    {
                        GameStateManager.LogError("[LitWindow::OnGameStateChanged] Unhandled LevelWorld");
                        return;
                    }
            }

            transform.position = new Vector3(srcBounds.pos.x, srcBounds.pos.y, 0);

            minX = srcBounds.minX;
            minY = srcBounds.minY;
            maxX = srcBounds.maxX;
            maxY = srcBounds.maxY;
        }
    }

    void UpdateMesh()
    {

        GetCorners(ref cachedTargets);
        verts[0] = GetOpposite();
        verts[1] = GetCorner(cachedTargets[0]);
        verts[2] = GetCorner(cachedTargets[1]);

        // Each far vertex lies extrude units from the light along the ray through its window
        // vertex.
        verts[3] = (verts[0] - LightPos).normalized * extrude + LightPos;
        verts[4] = (verts[1] - LightPos).normalized * extrude + LightPos;
        verts[5] = (verts[2] - LightPos).normalized * extrude + LightPos;
        newMesh.vertices = verts;
    }

    void Update()
    {
        // While covered, the method returns before the mesh or alpha is updated. All three sprites
        // follow windowSprite's enabled state as one group.
        if (IsCovered())
        {
            if (lightRend && lightRend.enabled)
                lightRend.enabled = false;
            if (windowSprite.enabled)
            {
                windowSprite.enabled = false;
                tintables.enabled = false;
                paneSprite.enabled = false;
            }
            return;
        }
        if (lightRend && !lightRend.enabled)
            lightRend.enabled = true;
        if (!windowSprite.enabled)
        {
            windowSprite.enabled = true;
            tintables.enabled = true;
            paneSprite.enabled = true;
        }

        UpdateMesh();

        if (lightRend)
        {
            // Renderer.material gives this renderer its own material instance, so the alpha does
            // not spread to other windows.
            lightRend.material.SetFloat("_Alpha", GetLightIntensity());
        }

        if (windowSprite && windowSprite.enabled)
        {
            Color tint = daylightColor;
            // Below one third of the remaining time, the tint goes from night to sunset; below two
            // thirds, from sunset to daylight; otherwise it is daylight. Example: 0.5 gives (0.5 -
            // 0.3333) * 3 = 0.5, halfway from sunset to daylight.
            if (GameStateManager.Get().TimeRemainingVisual < .3333f)
            {
                tint = Color.Lerp(nightColor, sunsetColor, GameStateManager.Get().TimeRemainingVisual * 3);
            }
            else if (GameStateManager.Get().TimeRemainingVisual < .6666f)
            {
                tint = Color.Lerp(sunsetColor, daylightColor, (GameStateManager.Get().TimeRemainingVisual - .3333f) * 3);
            }
            tintables.color = tint;
        }
    }
}
