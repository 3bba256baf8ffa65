/*
 * Holds one friend's or opponent's profile and lazily fetches two things for it. Extra profile
 * data comes through the integration service and is cached in friendInfoResponse. A photo texture
 * is downloaded once by coroutine and cached in mTex, and every result is fitted to the target
 * widget by a single sizing step. A friend built from an opponent reply starts with a response
 * that holds only rating and name. GetAdditionalData therefore returns that response without a
 * request unless it is forced.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class FriendInfo
{
    #region Fields
    public string uid;
    public string name;
    public string lastName;
    public string photo;
    public bool online;
    public Dictionary<string, int> campaigns;
    /// <summary>
    /// The cached texture is shared by every photo request on this object, including a fallback
    /// face. Once it is set, later GetPhoto calls apply it directly instead of downloading.
    /// </summary>
    private Texture2D mTex = null;
    internal FriendInfoResponse friendInfoResponse;
    /// <summary>
    /// Only the most recent callback is kept, so a second call made before the first reply arrives
    /// replaces the earlier caller.
    /// </summary>
    private Action<FriendInfoResponse> additionalDataCallback;
    #endregion

    #region Constructors
    public FriendInfo()
    {
    }

    public FriendInfo(OpponentInfoResponse opponentInfo)
    {
        name = opponentInfo.name;
        photo = opponentInfo.photo;
        friendInfoResponse = new FriendInfoResponse();
        friendInfoResponse.rating = opponentInfo.rating;
        friendInfoResponse.name = name;
    }
    #endregion

    #region Public Methods
    public override string ToString()
    {
        return string.Format("FriendInfo: Uid: {0}, Name: {1}, Last Name: {2}, Photo: {3} ------{4}", uid, name, lastName, photo, friendInfoResponse);
    }

    /// <summary>
    /// With a uid other than String.Empty, the cached response is used unless it is null or forced
    /// is true; otherwise the integration service is asked. A null uid is not equal to
    /// String.Empty, so it also takes this path. An empty uid reports null to the callback.
    /// </summary>
    public void GetAdditionalData(Action<FriendInfoResponse> additionalCallback, bool forced = false)
    {
        additionalDataCallback = additionalCallback;
        if (uid != String.Empty)
        {
            if (friendInfoResponse == null || forced)
            {
				Session.IntegrationService.GetFriendInfo(this, GetFriendInfoCallback);
            }
            else
            {
                GetFriendInfoCallback(friendInfoResponse);
            }
        }
        else if (additionalDataCallback != null)
        {
            additionalDataCallback(null);
        }
    }

    /// <summary>
    /// The result is stored as the new cache before the callback runs, so later non-forced calls
    /// reuse it.
    /// </summary>
    private void GetFriendInfoCallback(FriendInfoResponse obj)
    {
        friendInfoResponse = obj;
        if (additionalDataCallback != null)
            additionalDataCallback(obj);
    }
    #endregion

    #region Photos
    /// <summary>
    /// One of three paths is chosen. With no photo URL, the fallback face is used. With no cached
    /// texture, a download starts on the UI root's coroutine runner. Otherwise the cached texture
    /// is applied at once.
    /// </summary>
    internal void GetPhoto(GameObject loading, UITexture photoTexture, MonsterKind fallBackFace = MonsterKind.None, int photoW = 100, int photoH = 100)
    {
        if (string.IsNullOrEmpty(photo))
        {
            SetFallBackTexture(loading, photoTexture, photoW, photoH, fallBackFace);
        }
        else if (mTex == null)
        {
            GuiBase.UIRoot2D.StartCoroutine(StartDownload(loading, photoTexture, photoW, photoH, fallBackFace));
        }
        else
        {
            SetTexture(loading, photoTexture, photoW, photoH);
        }
    }

    private IEnumerator StartDownload(GameObject loading, UITexture photoTexture, int photoW, int photoH, MonsterKind fallBackFace)
    {
        // Only SetTexture hides this indicator again, so it stays shown if neither the download
        // nor the fallback produces a texture.
        NGUITools.SetActive(loading, true);
        WWW www = new WWW(photo);
        yield return www;
        if (www.error != null)
        {
            Debug.Log(www.error);
            SetFallBackTexture(loading, photoTexture, photoW, photoH, fallBackFace);
        }
        else
        {
            // The downloaded texture is cached before it is applied, so later GetPhoto calls on
            // this object skip the download.
            mTex = www.texture;
            if (mTex != null)
            {
                SetTexture(loading, photoTexture, photoW, photoH);
            }
            www.Dispose();
        }
    }

    private void SetFallBackTexture(GameObject loading, UITexture photoTexture, int photoW, int photoH, MonsterKind fallBackFace)
    {
        // The face name is built from the lower-cased enum name plus a fixed suffix; None is
        // replaced by the generic unknown face.
        string texName = fallBackFace.ToString().ToLower() + "-monster-icon300";
        if (fallBackFace == MonsterKind.None)
        {
            texName = "UnknownFace";
        }
        mTex = PrefabLibrary.GetFace(texName);

        if (mTex != null)
        {
            SetTexture(loading, photoTexture, photoW, photoH);
        }
    }

    private void SetTexture(GameObject loading, UITexture photoTexture, int photoW, int photoH)
    {

        // The texture is scaled to fit the requested box while keeping its aspect ratio. A
        // wider-than-tall image is fitted to photoW, and any other image to photoH. For example, a
        // 200x100 texture with photoW 100 becomes 100x50, and a 100x200 texture with photoH 100
        // becomes 50x100.
        float width = mTex.width;
        float height = mTex.height;
        // считаем размеры
        if (width / height > 1)
        {
            height *= photoW / width;
            width = photoW;
        }
        else
        {
            width *= photoH / height;
            height = photoH;
        }

        // The widget may have been destroyed while the download ran, so it is checked first.
        // MakePixelPerfect runs before the explicit width and height, so the computed size is the
        // one that remains.
        if (photoTexture != null)
        {
            photoTexture.mainTexture = mTex;
            photoTexture.MakePixelPerfect();
            photoTexture.color = Color.white;
            photoTexture.width = (int)width;
            photoTexture.height = (int)height;
        }
        else
        {
            Debug.LogWarning("Texture loaded, but UItexture already destroyed");
        }
        NGUITools.SetActive(loading, false);
    }
    #endregion
}
