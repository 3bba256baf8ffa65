/*
 * Draws a speech cloud above a speaking monster as a framed box mesh with a tail vertex. The mesh
 * changes by moving vertex coordinates, and it is rebuilt only when the size or tail offset
 * changes. Configure sizes the cloud from its localized label, anchors it to the speaker and hands
 * control to the SimpleDialog on the same object. ManualUpdate is called from outside and keeps
 * the cloud on screen with the tail pointing at the speaker.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = System.Random;

// classes: Monster, The, SimpleDialog
public class DialogCloud : Script
{

    #region Widget
    // ширина рамки
    private const float b = 0.2f;

    // размер (половина) всего облака
    private Vector2 Size = new Vector2(2f, 1f);

    private const int GuiButtonWidth = 100;
    // Дельта между текущим монстером и точкой облака, к которой прикрепляется хвостик
    private Vector2 SayerDelta = new Vector2(0.6f, 0.6f);

    private MeshFilter meshFilter;
    private Vector3[] Vertextes;
    private Vector2[] TexCoords;
    private int[] Triangles;
    #endregion

    private Monster speaker;
    private UILabel uilabel;

    // Use this for initialization
    void Awake()
    {
        meshFilter = GetComponent<MeshFilter>();
        // These are working copies of the mesh arrays; SetX and SetY edit them, and UpdateMesh
        // gives them to a fresh mesh.
        Vertextes = (Vector3[])meshFilter.mesh.vertices.Clone();
        TexCoords = (Vector2[])meshFilter.mesh.uv.Clone();
        Triangles = (int[])meshFilter.mesh.triangles.Clone();
        uilabel = transform.FindChild("Label").GetComponent<UILabel>();
    }

    public void SetSize(Vector2 size)
    {
        if (Mathf.Abs(Size.x - size.x) > 0.0001f || Mathf.Abs(Size.y - size.y) > 0.0001f)
        {
            Size = size;
            UpdateMesh();
        }
    }

    public void SetDelta(Vector2 delta)
    {
        if (Mathf.Abs(SayerDelta.x - delta.x) > 0.0001f || Mathf.Abs(SayerDelta.y - delta.y) > 0.0001f)
        {
            SayerDelta = delta;
            UpdateMesh();
        }
    }

    private void UpdateMesh()
    {
        // Vertex indices form four columns and four rows. With Size (2, 1) and b 0.2 the columns
        // sit at -2, -1.8, 1.8 and 2, and the rows at -1, -0.8, 0.8 and 1. Vertex 14 is the tail
        // tip, placed at SayerDelta.
        SetX(-Size.x, new[] { 0, 7, 8, 9 });
        SetX(-Size.x + b, new[] { 2, 1, 5, 22 });
        SetX(Size.x - b, new[] { 16, 13, 12, 21 });
        SetX(Size.x, new[] { 17, 18, 19, 20 });

        SetY(-Size.y, new[] { 0, 2, 4, 10, 11, 15, 16, 17 });
        SetY(-Size.y + b, new[] { 7, 1, 3, 6, 13, 18 });
        SetY(Size.y - b, new[] { 8, 5, 12, 19 });
        SetY(Size.y, new[] { 9, 22, 21, 20 });
        SetY(SayerDelta.y, new[] { 14 });
        SetX(SayerDelta.x, new[] { 14 });

        // The old mesh is destroyed before a new one replaces it, so repeated resizes leave no
        // meshes behind.
        if (meshFilter.mesh != null)
            Destroy(meshFilter.mesh);
        Mesh mesh = meshFilter.mesh = new Mesh();
        mesh.name = "DialogCloud";
        mesh.vertices = Vertextes;
        mesh.triangles = Triangles;
        mesh.uv = TexCoords;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();
    }

    private void SetX(float x, int[] ints)
    {
        foreach (var i in ints)
            Vertextes[i].x = x;
    }

    private void SetY(float y, int[] ints)
    {
        foreach (var i in ints)
            Vertextes[i].y = y;
    }

    public void SetSpeaker(Monster monster)
    {
        speaker = monster;
        transform.position = GetCloudPosition();
    }

    private Vector3 GetCloudPosition()
    {
        if (speaker == null)
        {
            Debug.Log("Speaker is DEAD!");
            return Vector3.zero;
        }
        // Speakers far from the camera get extra height. Past 15 units of horizontal distance the
        // cloud rises by 1/20 unit per unit, so at 35 units it rises by 1.
        var delta = Mathf.Max(0f, Mathf.Abs(speaker.transform.position.x - The.camera.transform.position.x) - 15f);
        var result = speaker.transform.position + speaker.config.UnitLevelConfig.HealthBarOffset + new Vector3(0f, 0.5f + Size.y + delta / 20f, 0f);

        var lowLeftPoint = Utils.ScreenToGame(new Vector2(GuiButtonWidth, Screen.height), result.z);
        var upRightPoint = Utils.ScreenToGame(new Vector2(Screen.width - GuiButtonWidth, 0), result.z);

        // The horizontal bounds keep the whole cloud, with half-width Size.x, clear of a
        // GuiButtonWidth-pixel strip on each side of the screen.
        var minX = lowLeftPoint.x + Size.x;
        var maxX = upRightPoint.x - Size.x;

        var minY = lowLeftPoint.y - Size.y;
        var maxY = upRightPoint.y + Size.y;

        result.x = Mathf.Clamp(result.x, minX, maxX);
        result.y = Mathf.Clamp(result.y, maxY, minY);

        return result;
    }

    public void ManualUpdate()
    {
        if (speaker != null)
        {
            transform.position = GetCloudPosition();
            // This is the offset from the cloud centre to the speaker's health-bar point, cut down
            // to 2D; SetDelta rebuilds the mesh only if it moved.
            var delta = (Vector2)(speaker.transform.position + speaker.config.UnitLevelConfig.HealthBarOffset - transform.position);
            SetDelta(delta);
        }
    }

    public SimpleDialog Configure(DialogConfig config)
    {
        uilabel.text = Localization.Localize(config.Text);
        int newLines = 0;
        foreach (var symbol in config.Text)
        {
            if (symbol == '\n')
            {
                newLines++;
            }
        }
        // Label pixels are scaled by 1/10, halved to a half-extent, and given a 0.3 margin. A 200
        // by 60 label gives Size (10.3, 3.3) and a 20.6 by 6.6 collider.
        SetSize(new Vector2(uilabel.width, uilabel.height) / 10f / 2f + new Vector2(0.3f, 0.3f));
        SetSpeaker(config.Speaker);
        The.gameLogic.BackgroundCamera.dialogs.Add(this);
        var dialog = GetComponent<SimpleDialog>();
        dialog.ManualStart(config);
        var boxCollider = GetComponent<BoxCollider>();
        boxCollider.size = (Vector3)(Size * 2f);

        UIEventListener.Get(gameObject).onClick = a => dialog.DefaultButtonClick();
        return dialog;
    }
}
