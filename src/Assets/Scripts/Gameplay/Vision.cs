/*
 * Tracks how far one player can see along the x axis and turns that into a 0..1 visibility factor
 * for any position. ManualStart must run first, because it places visionStart at the mob graph end
 * opposite the player's default direction; until then the start stays at 0. UpdateVision and
 * SetVision push the border outward, and ManualUpdate pulls it back at a fixed rate while no push
 * is recent. For the local player, ManualUpdate also moves the UI fog object to the border.
 * DisableFog moves the start past the player's own end of the graph so points up to that end are
 * fully visible.
 */
using System;
using System.Linq;
using UnityEngine;

public class Vision
{
    private const float FogWidth = 87.5f * 3;
    private const float VisionFadeSpeed = 1f;
    private const float VisionFadeDelay = 0;
    /// <summary>
    /// Width in x over which visibility ramps from 0 at the border to 1 further inside.
    /// </summary>
    private const float FogFade = 2;
    /// <summary>
    /// Time after which fading may resume; pushed forward by each increase.
    /// </summary>
    float lastIncrease;

    float visionDistance;

    float visionStart;
    PlayerClass player;

    public Vision(PlayerClass aPlayer)
    {
        player = aPlayer;
        visionDistance = 0;
    }

    public void ManualStart()
    {
        switch (player.DefaultDirection)
        {
            case GraphDirection.Left:
                visionStart = player.MobGraph.Right.position.x;
                break;
            case GraphDirection.Right:
                visionStart = player.MobGraph.Left.position.x;
                break;
        }
    }

    public bool IsVisible(Vector3 position)
    {
        return GetVisionK(position) > 0.0001f;
    }

    public bool IsVisible(MonoBehaviour obj)
    {
        return IsVisible(obj.transform.position);
    }

    public float GetVisionK(Vector3 position)
    {
        // Example: Right direction, start 0, distance 10 gives border 10; x = 9 gives deltaX 1 and
        // K 0.5, and x = 12 gives a negative deltaX and K 0.
        var deltaX = FogDirection * (VisionBorder - position.x);
        return Mathf.Clamp01(deltaX / FogFade);
    }

    /// <summary>
    /// Border lies distance units from the start, in the player's direction: +x for Right and -x
    /// for Left.
    /// </summary>
    float VisionBorder { get { return visionStart + visionDistance * FogDirection; } }
    int FogDirection { get { return player.DefaultDirection == GraphDirection.Right ? 1 : -1; } }

    public void SetVision(float x)
    {
        // Holds the new distance against fading for ten seconds.
        lastIncrease = Time.time + 10;
        visionDistance = x;
    }
    public void UpdateVision(Transform transform, float distance)
    {
        // Unit's offset from the start along the player's direction plus its own reach. Negative
        // results clamp to 0, and this method can only grow vision.
        var mix = (transform.position.x - visionStart) * FogDirection + distance;
        mix = Math.Max(0, mix);
        if (mix > visionDistance)
        {
            // Setting the current time blocks fading for this frame only, since fading needs
            // lastIncrease to be earlier than Time.time.
            lastIncrease = Time.time;
            visionDistance = mix;
        }
    }

    public void ManualUpdate()
    {
        if (lastIncrease < Time.time)
        {
            // Shrinks at VisionFadeSpeed units per second, never below 0.
            visionDistance -= Time.deltaTime * VisionFadeSpeed;
            visionDistance = Mathf.Max(0, visionDistance);
        }
        // Only the local player's border drives the on-screen fog.
        if (player == The.Players.Local)
        {
            switch (player.DefaultDirection)
            {
                case GraphDirection.Left:
                    The.ui.FogOfWar.localPosition = new Vector3(VisionBorder - FogWidth, 0, 0);
                    break;
                case GraphDirection.Right:
                    The.ui.FogOfWar.localPosition = new Vector3(VisionBorder - 3f, 0, 0);
                    break;
            }
        }
    }

    public void DisableFog()
    {
        // Right direction: start becomes Right.x + 5, so any x up to that end lies at least 5
        // inside the border and gets K = 1.
        switch (player.DefaultDirection)
        {
            case GraphDirection.Left:
                visionStart = player.MobGraph.Left.position.x - 5f;
                break;
            case GraphDirection.Right:
                visionStart = player.MobGraph.Right.position.x + 5f;
                break;
        }
    }
}
