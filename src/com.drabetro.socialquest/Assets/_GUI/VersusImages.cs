/*
 * Fills versus-screen UITextures from a list of monster kinds with textures, falling back to a
 * random kind that has an image. SetTextures resolves the left kind first, then the right one
 * while avoiding the left result. It writes both kinds back through ref.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VersusImages : MonoBehaviour
{
    [Serializable]
    public class MonsterImage
    {
        public MonsterKind MonsterKind;
        public Texture2D Texture;
    }

    public List<MonsterImage> images = new List<MonsterImage>();

    /// <summary>
    /// Returns the first entry of the kind that has a texture; entries without one are ignored.
    /// </summary>
    private Texture2D GetTexture(MonsterKind kind)
    {
        foreach (MonsterImage image in images)
        {
            if (image != null && image.MonsterKind == kind && image.Texture != null)
            {
                return image.Texture;
            }
        }
        return null;
    }

    internal MonsterKind GetRandomMonsterKind()
    {
        List<MonsterKind> kinds = new List<MonsterKind>();
        foreach (MonsterImage image in images)
        {
            // Each kind is added once, so duplicate entries don't raise its odds.
            if (image != null && image.Texture != null && !kinds.Contains(image.MonsterKind))
            {
                kinds.Add(image.MonsterKind);
            }
        }
        if (kinds.Count == 0)
        {
            return MonsterKind.None;
        }
        return kinds[UnityEngine.Random.Range(0, kinds.Count)];
    }

    private MonsterKind EnsureImage(MonsterKind kind, MonsterKind avoid)
    {
        if (GetTexture(kind) != null)
        {
            return kind;
        }
        // Up to five random draws try to avoid the other side's kind. If all of them hit it, a
        // sixth draw is taken as it comes. An empty list gives MonsterKind.None.
        for (int i = 0; i < 5; i++)
        {
            MonsterKind other = GetRandomMonsterKind();
            if (other != avoid)
            {
                return other;
            }
        }
        return GetRandomMonsterKind();
    }

    internal void SetTextures(UITexture left, UITexture right, ref MonsterKind leftKind, ref MonsterKind rightKind)
    {
        leftKind = EnsureImage(leftKind, rightKind);
        rightKind = EnsureImage(rightKind, leftKind);
        SetTexture(left, leftKind);
        SetTexture(right, rightKind);
    }

    internal void SetSingleTexture(UITexture target, MonsterKind kind, GameObject holder)
    {
        Texture2D texture = GetTexture(kind);
        if (holder != null)
        {
            // With no image for the kind, the holder is hidden and the target keeps its old
            // texture.
            NGUITools.SetActive(holder, texture != null);
        }
        if (texture != null)
        {
            SetTexture(target, kind);
        }
    }

    private void SetTexture(UITexture target, MonsterKind kind)
    {
        if (target == null)
        {
            return;
        }
        Texture2D texture = GetTexture(kind);
        target.mainTexture = texture;
        if (texture != null)
        {
            target.MakePixelPerfect();
        }
    }
}
