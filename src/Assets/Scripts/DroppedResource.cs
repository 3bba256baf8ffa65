/*
 * Handles a resource pickup lying on the graph. Collect marks it collected and hands it to the
 * game logic. CollectResource then shows a floating "+N" label and starts a coroutine. The
 * coroutine flies the object toward the GUI slot for its resource type, then credits the player.
 */
using UnityEngine;
using System.Collections;


public class DroppedResource : AbstractDroppedResource
{
    private ResourceType resourceType;
    public GUIText floatingNumbers;
    public AudioClip soundToPlay;
    internal GameResources resources;

    /// <summary>
    /// inventory should be placed with a value
    /// </summary>
    /// <param name="index"></param>
    public void ManualStart(GameResources gameResources, GraphPosition graphPosition, ResourceType key, int index)
    {
        // The base call sets up the graph position and index first. The resource data is stored
        // afterwards, and the idle animation is queued after any clip already playing.
        base.ManualStart(graphPosition, index);
        resources = gameResources;
        resourceType = key;
        childAnimation.PlayQueued("ResourceIdleAnimation");
    }

    public ResourceType ResourceType
    {
        get { return resourceType; }
        set { resourceType = value; }
    }

    public override WalkResult Collect(PlayerClass walker)
    {
        // The collected flag makes repeated walks over the pickup trigger collection only once.
        // Destroyed is returned either way.
        if (!collected)
        {
            collected = true;
            Utils.PlaySound(soundToPlay);
            The.gameLogic.CollectResource(walker, this, resources);
        }
        return WalkResult.Destroyed;
    }

    /// <summary>
    /// Collect resource by given player
    /// </summary>
    /// <param name="player"></param>
    /// <param name="resources"></param>
    public void CollectResource(PlayerClass player, GameResources resources)
    {
        ShowFloatingPopup(resources);

        StartCoroutine(CollectResourceCoroutine(player, resources));
    }

    private Vector3 labelPos;

    private void ShowFloatingPopup(GameResources resources)
    {
        // GUIText is placed in viewport coordinates, so the world position is converted with
        // WorldToViewportPoint. The label is destroyed after 2 seconds.
        labelPos = The.camera.WorldToViewportPoint(transform.position);
        GUIText gui = (Instantiate(floatingNumbers, labelPos, Quaternion.identity) as GUIText);

        gui.text = "+" + resources.GetTotalResources();

        Destroy(gui.gameObject, 2);
    }

    private IEnumerator CollectResourceCoroutine(PlayerClass player, GameResources resources)
    {
        Vector3 startPos = transform.position;
        Vector3 startCamera = The.camera.transform.position;
        float lastUpdate = Time.realtimeSinceStartup;
        // t advances by real elapsed time times 3, so the flight takes about a third of a second
        // and ignores Time.timeScale pauses.
        for (float t = 0; t < 1.0f; )
        {
            lastUpdate = Time.realtimeSinceStartup;
            var flyTo = Utils.ScreenToWorldAtCamera(The.gameLogic.gui.resourcePositions[this.ResourceType]);
            // The start point is shifted by how far the camera has moved, and the target is
            // recomputed every frame from the on-screen slot, so the flight stays fixed on screen
            // while the camera pans.
            transform.position = Vector3.Lerp(startPos  + (The.camera.transform.position - startCamera), flyTo, t);
            yield return null;
            t += (Time.realtimeSinceStartup - lastUpdate) * 3f;
        }
        // Destruction is delayed 0.1 s, so the object still exists when DropResourcesToPlayer
        // receives it.
        Destroy(gameObject, 0.1f);
        player.DropResourcesToPlayer(this, resources);
    }
}
