/*
 * Draws a centered immediate-mode GUI menu box. Begin sets a scaled GUI matrix and opens a
 * vertical group with a caption row and an optional close button. End closes the group, lowers the
 * depth and restores the matrix, so each Begin needs a matching End.
 */
using System;
using UnityEngine;

public static class Menu
{
    private const float RowHeight = 40f;

    private static int depth;

    public static void Begin(string captionKey, int rows, int width, int offsetY, Action onClose)
    {
        depth++;
        // The height counts the caption row plus the rows, 40 each: 3 rows give 160.
        float height = (rows + 1) * RowHeight;
        float x = (GuiBase.screenWidth / GuiBase.resizeKoef - width) / 2f;
        float y = (GuiBase.screenHeight / GuiBase.resizeKoef - height) / 2f + offsetY;
        GUI.matrix = Matrix4x4.TRS(new Vector3(x * GuiBase.resizeKoef, y * GuiBase.resizeKoef, 0f), Quaternion.identity, new Vector3(GuiBase.resizeKoef, GuiBase.resizeKoef, 1f));

        GUILayout.BeginVertical();
        GUILayout.BeginHorizontal();
        GUILayout.Label(Localization.Localize(captionKey));
        GUILayout.FlexibleSpace();
        bool closePressed = onClose != null && GUILayout.Button("X");
        GUILayout.EndHorizontal();

        if (onClose != null && (closePressed || (depth == 1 && Utils.Back())))
        {
            onClose();
        }
    }

    public static void End()
    {
        GUILayout.EndVertical();
        if (depth > 0)
        {
            depth--;
        }
        GuiBase.SetGuiMatrix();
    }
}
