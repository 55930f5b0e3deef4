/*
 * Draws health bars as flat 2D quads over each camera's image once it has rendered. Game code
 * calls the static AddHealthBar during a frame to queue a world position, a health fraction, a
 * side, a bar kind and an armor amount. The first call in a new frame clears the previous frame's
 * list. OnPostRender, on every camera that carries this component, projects each queued position
 * to normalized screen space. It then emits up to three quads per bar through immediate-mode GL: a
 * backing plate, a health fill and, when armor is positive, an armor strip stacked above the fill.
 */
using System;
using UnityEngine;

/// <summary>
/// This is some fancy spaghetti code that gets around the problem
/// of drawing 2D coordinates in a 3D world with a skewed Z transform 
/// relative to the camera view.
/// 
/// Hook this up to a named camera holder in the rig, and it locally draws within the camera view
/// when given a world coordinate and a color.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraHealthBars : MonoBehaviour
{
    /// <summary>
    /// Size per bar kind in normalized screen units, where 0 to 1 spans the view: x is the full bar
    /// width, y its height, and z the margin by which the plate extends past the fill on every
    /// side.
    /// </summary>
    public Vector3 hbSizeWarrior = new Vector3(0.01f, 0.001f, 0.0001f);
    public Vector3 hbSizeTitan = new Vector3(0.01f, 0.001f, 0.0001f);
    public Vector3 hbSizeTower = new Vector3(0.01f, 0.001f, 0.0001f);
    public Vector3 hbSizeCastle = new Vector3(0.01f, 0.001f, 0.0001f);
    /// <summary>
    /// Multiplier on y that gives the armor strip's height; the plate grows upward by the same
    /// amount when armor is shown.
    /// </summary>
    public float armorScale = 1;

    /// <summary>
    /// The plate color goes behind every bar; color0 or color1 fills health for side 0 or any other
    /// side, and color2 or color3 fills armor the same way.
    /// </summary>
    public Color colorPlate = Color.black;
    public Color color0 = Color.cyan;
    public Color color1 = Color.red;
    public Color color2 = Color.green;
    public Color color3 = Color.green;

    /// <summary>
    /// Static, so every camera using this component shares one material, created the first time any
    /// instance starts.
    /// </summary>
    static Material lineMaterial = null;
    Camera cam;

    public enum HealthBarType { Warrior = 0, Titan = 1, Tower = 2, Castle = 3, None = 4 }

    public struct HealthBar
    {
        public Vector3 pt;
        public float health;
        public int side;
        public HealthBarType type;
        public float armor;
    }

    /// <summary>
    /// Static, so every camera draws the same list; it begins with 400 entries, doubles when full
    /// and never shrinks.
    /// </summary>
    static HealthBar[] healthBars = new HealthBar[400];
    static int healthBarCount = 0;
    /// <summary>
    /// Frame number of the latest AddHealthBar call; OnPostRender draws only when it equals the
    /// current frame.
    /// </summary>
    static int lastFrameRateCount = -1;

    void Start()
    {
        cam = GetComponent<Camera>();
        Debug.Log("Setting up for: " + cam.name, cam);

        CreateLineMaterial();
    }

    static void CreateLineMaterial()
    {
        // Unity's Object bool conversion is false both before creation and after the material has
        // been destroyed, so either case rebuilds it.
        if (!lineMaterial)
        {
            Shader shader = Shader.Find("Hidden/Internal-Colored");
            lineMaterial = new Material(shader);
            lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            // Culling off draws the quads whatever their vertex winding, and depth writes are
            // disabled.
            lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            lineMaterial.SetInt("_ZWrite", 0);
        }
    }

    static public void AddHealthBar(Vector3 p, float health, int side, HealthBarType type, float armor = 0)
    {
        // None is rejected before the frame check, so such a call never clears the list.
        if (type == HealthBarType.None) return;
        if (Time.frameCount != lastFrameRateCount)
        {
            // Probably a bug here with more than 1 camera; they'll overwrite each other
            lastFrameRateCount = Time.frameCount;
            healthBarCount = 0; // Reset 
        }
        // Bars at zero or negative health are not stored, but the reset above has already run, so
        // a new frame still starts empty.
        if (health > 0)
        {
            healthBars[healthBarCount].pt = p;
            healthBars[healthBarCount].health = health;
            healthBars[healthBarCount].side = side;
            healthBars[healthBarCount].type = type;
            healthBars[healthBarCount].armor = armor;
            ++healthBarCount;
            // The array grows right after the write, so the next index is always valid; for
            // example, storing index 399 makes the count 400 and resizes the array to 800.
            if (healthBarCount >= healthBars.Length)
            {
                Array.Resize(ref healthBars, healthBars.Length * 2);
            }
        }
    }

    // Will be called after all regular rendering is done
    void OnPostRender()
    {
        if (Dalvodor.Siege.Game.GameMaster.instance != null 
            && Dalvodor.Siege.Game.GameMaster.instance.hideHealthBars)
        {
            return;
        }

        // A list filled in an earlier frame is skipped because lastFrameRateCount no longer
        // matches.
        if (healthBarCount == 0 || lastFrameRateCount != Time.frameCount) return;

        GL.PushMatrix();
        lineMaterial.SetPass(0);
        // LoadOrtho maps (0,0) to the bottom-left and (1,1) to the top-right, which matches the
        // normalized coordinates built below.
        GL.LoadOrtho();

        GL.Begin(GL.TRIANGLES);

        Vector3 s = Vector3.zero;

        // Half a pixel in normalized units; at 1920x1080 this is about (0.00026, 0.00046).
        Vector3 bias = new Vector3(0.5f / cam.pixelWidth, 0.5f / cam.pixelHeight);
        // Scales horizontal margins so the border has the same pixel thickness on all sides: at
        // 1920x1080 the ratio is 0.5625, and a 0.0001 margin gives 0.0001×0.5625×1920 ≈ 0.108 px
        // across and 0.0001×1080 ≈ 0.108 px vertically.
        float cameraScale = (float)cam.pixelHeight / (float)cam.pixelWidth;
        for (int i = 0; i < healthBarCount; ++i)
        {
            HealthBar h = healthBars[i];
            Vector3 p = cam.WorldToScreenPoint(h.pt);
            // Pixel coordinates become 0 to 1 fractions of the view; depth is dropped.
            Vector3 v = new Vector3(p.x / cam.pixelWidth, p.y / cam.pixelHeight);

            v += bias;

            // AddHealthBar filters out None, so every stored kind reaches one of these cases.
            switch (h.type)
            {
                case HealthBarType.Warrior:
                    s = hbSizeWarrior;
                    break;
                case HealthBarType.Titan:
                    s = hbSizeTitan;
                    break;
                case HealthBarType.Castle:
                    s = hbSizeCastle;
                    break;
                case HealthBarType.Tower:
                    s = hbSizeTower;
                    break;
            }
            Vector3 sh = s * 0.5f;
            if (v.y >= 0 || v.y <= 1)
            {
                // The plate spans the fill plus the margin; with armor, its top also rises by the
                // armor strip height so the strip sits inside it.
                float xl = v.x - sh.x - s.z * cameraScale;
                float xu = v.x + sh.x + s.z * cameraScale;
                float yl = v.y - sh.y - s.z;
                float yu = v.y + sh.y + s.z;
                if (h.armor > 0) yu += s.y * armorScale;
                Vector3 v00 = new Vector3(xl, yl, 0);
                Vector3 v10 = new Vector3(xu, yl, 0);
                Vector3 v01 = new Vector3(xl, yu, 0);
                Vector3 v11 = new Vector3(xu, yu, 0);
                // Each quad is two triangles, (v00, v10, v01) and (v10, v11, v01).
                GL.Color(colorPlate);
                GL.Vertex(v00);
                GL.Vertex(v10);
                GL.Vertex(v01);
                GL.Vertex(v10);
                GL.Vertex(v11);
                GL.Vertex(v01);

                xl = v.x - sh.x;
                // The fill is anchored at the bar's left edge; for example, health 0.5 with width
                // 0.01 fills 0.005 of the screen width.
                xu = xl + s.x * h.health;
                yl = v.y - sh.y;
                yu = v.y + sh.y;
                v00 = new Vector3(xl, yl, 0);
                v10 = new Vector3(xu, yl, 0);
                v01 = new Vector3(xl, yu, 0);
                v11 = new Vector3(xu, yu, 0);
                GL.Color(h.side == 0 ? color0 : color1);
                GL.Vertex(v00);
                GL.Vertex(v10);
                GL.Vertex(v01);
                GL.Vertex(v10);
                GL.Vertex(v11);
                GL.Vertex(v01);

                if (h.armor > 0)
                {
                    // The armor strip starts at the same left edge with width s.x×armor, and its
                    // bottom is the fill's top.
                    xu = xl + s.x * h.armor;
                    yl = yu;
                    yu = yl + s.y * armorScale;
                    v00 = new Vector3(xl, yl, 0);
                    v10 = new Vector3(xu, yl, 0);
                    v01 = new Vector3(xl, yu, 0);
                    v11 = new Vector3(xu, yu, 0);
                    GL.Color(h.side == 0 ? color2 : color3);
                    GL.Vertex(v00);
                    GL.Vertex(v10);
                    GL.Vertex(v01);
                    GL.Vertex(v10);
                    GL.Vertex(v11);
                    GL.Vertex(v01);
                }
            }
        }

        GL.End();
        GL.PopMatrix();
    }
}
