/*
 * Moves the scene camera along a horizontal track built from the scene graph. Each frame,
 * ManualUpdate reads touch or mouse scroll input unless the camera is locked. It then chases a
 * follow target, coasts on leftover velocity, or holds still, and places the camera from the 2D
 * position `current`. A drag sets `target` to the pointer's screen displacement times a
 * world-per-pixel scale fixed when the drag begins, and `current` eases toward it. Any scroll
 * movement drops the target set by FollowHero or Follow. Shake adds a temporary bouncing offset,
 * repeated on other clients by RPC in network games.
 */
using System;
using System.Collections;
using UnityEngine;

public class CameraScroller : MonoBehaviour
{
    /// <summary>
    /// Inertial friction: while the x speed is above 15 units/s it decays slowly (0.1 per second),
    /// and below that it decays quickly (1.5 per second).
    /// </summary>
    private const float CameraFrictionLimit   = 15.0f;
    private const float CameraFrictionSmall   = 0.1f;
    private const float CameraFrictionBig     = 1.5f;
    /// <summary>
    /// A followed monster must look away from its default target for more than 0.75 s before the
    /// camera swings to the back offset. Offsets are fractions of the view's half-width
    /// (orthographicSize * aspect).
    /// </summary>
    private const float BackOffsetTime        = 0.75f;
    private const float BackOffset            = 0.2f;
    private const float BackOffsetVelocity    = 0.05f;
    private const float BackOffsetVelocityPower = 2;
    private const float ForwardOffset         = 0.5f;
    private const float ForwardOffsetVelocity = 0.1f;
    private const float ForwardOffsetVelocityPower = 2;
    private const float DetachedVelocity      = 0.05f;
    private const float DetachedVelocityPower = 2;
    /// <summary>
    /// Chase speed is sign * max(0.1, (distance + 2)^VelocityPower) * FlyVelocity, so these are the
    /// defaults for a fresh attach.
    /// </summary>
    private const float FlyVelocityAttachTo   = 1;
    private const float FlyVelocityPower      = 2;

    /// <summary>
    /// Free means no chase, MoveToTarget means approaching `target` with the speed formula, and
    /// OnTarget means `current` is pinned to `target`.
    /// </summary>
    internal enum CameraKind { Free, MoveToTarget, OnTarget }

    /// <summary>
    /// Captured by BeginScroll; every later drag position is measured against these.
    /// </summary>
    private Vector3 cameraOrigin, screenOrigin;
    private float   scale;
	
    /// <summary>
    /// The one touch that drives single-pointer scrolling; touches with other ids are ignored until
    /// it ends or is canceled.
    /// </summary>
    private int?    usedFingerId;

    private float   friction;

    internal Monster    FollowMonster;
    internal Transform  FollowTransform;
    private GraphDirection  MonsterDirection;
    private float startGoBack;

    private PlayerGraph graph;

    /// <summary>
    /// x runs along the track; y is only partly applied, blended by the graph node's follow factor
    /// in SetCameraPosition.
    /// </summary>
    private Vector2 current, target;

    /// <summary>
    /// deltaTime is the larger of scaled frame time and real time since the last update, so the
    /// camera keeps moving while game time is paused or slowed.
    /// </summary>
    private float deltaTime, lastTime;

    internal CameraKind cameraKind;
    private Vector2     velocity;
    private float       FlyVelocity = FlyVelocityAttachTo;
    private float       VelocityPower = FlyVelocityPower;

    /// <summary>
    /// MonsterDirectionFloat is -1 or 1. MonsterSpeed is added to the chase velocity so the camera
    /// keeps pace with a moving monster.
    /// </summary>
    private Vector3     monsterOffset;
    private int         MonsterDirectionFloat;
    private float       MonsterSpeed;
    
 
    /// <summary>
    /// Added to the final camera position; ResetOffset restores the phone-dependent y, and shaking
    /// displaces it temporarily.
    /// </summary>
    public Vector2 cameraOffset = new Vector2();

    private bool        MinimapInput;
    private bool        MinimapScroll;

    #region limits

    /// <summary>
    /// World x of the graph's leftmost and rightmost nodes; SetCameraPosition narrows these by the
    /// view half-width.
    /// </summary>
    public float LeftLimit, RightLimit, SceneWidth;

    #endregion
    /// <summary>
    /// Starts at the left end of the track, at y 0, in free mode with no motion.
    /// </summary>
    private void Awake()
    {
        graph = new PlayerGraph(NodeKind.Camera);
        RebuildGraph();
        current = new Vector2(graph.Left.position.x, 0);
        target = current;
        velocity = Vector2.zero;
        cameraKind = CameraKind.Free;
    }

    /// <summary>
    /// Depends on `graph` being built; it also resets the shake offset and resizes the minimap to
    /// the new scene width.
    /// </summary>
    private void UpdateLimits()
    {
        ResetOffset();
        LeftLimit = graph.Left.position.x;
        RightLimit = graph.Right.position.x;
        SceneWidth = RightLimit - LeftLimit;
        The.ui.minimapPanel.Resize();
    }

    private void ResetOffset() {
        // UI.PhoneK blends between no vertical offset (0) and the full phone offset (1).
        cameraOffset = new Vector2(0, Mathf.Lerp(0, GlobalSetup.CameraOffsetForPhones, UI.PhoneK));
    }

    public void RebuildGraph()
    {
        graph.BuildAllGraph(The.Graph);
        UpdateLimits();
    }

    /// <summary>
    /// Returns the physics hit point under the screen position, or else where the ray crosses the
    /// plane through the world origin with the given normal.
    /// </summary>
    private Vector3 GetRaycastHit(
        Vector2 screenPosition, Camera cam, Vector3 planeNormal)
    {
        Ray ray = cam.ScreenPointToRay(screenPosition);
        float distance;
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            distance = hit.distance;
        }
        else
        {
            Plane plane = new Plane(planeNormal, 0);
            plane.Raycast(ray, out distance);
        }
        return ray.GetPoint(distance);
    }

    /// <summary>
    /// World x units spanned by one screen pixel at that spot. For example, hits at x 3.00 and 3.02
    /// give 0.02.
    /// </summary>
    private float GetScreenWorldScale(
        Vector2 screenPosition, Camera cam, Vector3 planeNormal)
    {
        float left = GetRaycastHit(screenPosition, cam, planeNormal).x;
        float right = GetRaycastHit(screenPosition + Vector2.right, cam, planeNormal).x;
        return  right - left;
    }

    /// <summary>
    /// Claims a touch for scrolling if it is a free right-mouse press in the hero-move area or is
    /// already a scroll touch (&amp;&amp; binds tighter than ||). Returns true only for the tracked
    /// finger, which ends the caller's loop.
    /// </summary>
    private bool UpdateScroll(InputManager.Touch touch, ref bool wasInputEvent)
    {
        if (touch.type == TouchType.MouseRight && touch.usage == TouchUsage.Free && UI.IsHeroMoveArea(touch.position)
            || touch.usage == TouchUsage.Scroll
            )
        {
            InputManager.SetTouchUsage(touch, TouchUsage.Scroll);


            if (!usedFingerId.HasValue)
            {
                usedFingerId = touch.fingerId;
            }

            if (usedFingerId.Value == touch.fingerId)
            {
                switch (touch.phase) {
                case TouchPhase.Began:

                    BeginScroll(touch.position);
                    break;

                case TouchPhase.Moved:
                case TouchPhase.Stationary: 

                    UpdateScroll(touch.position);

                    // Began does not set wasInputEvent, so a bare press keeps any follow target;
                    // only moving or holding cancels it.
                    wasInputEvent = true;
                    break;

                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    usedFingerId = null;
                    break;
                }
				
                return true;
            }
        }
        return false;
    }

    private void BeginScroll(Vector2 touchPosition)
    {

        // The world scale is sampled once here, so the whole drag uses the pixel size at its start
        // point.
        screenOrigin = touchPosition;
        cameraOrigin = The.camera.transform.position;
        scale = GetScreenWorldScale(screenOrigin, The.camera, Vector3.up) / The.ui.CameraScale;

        friction = CameraFrictionBig;
        cameraKind = CameraKind.Free;
        velocity = Vector3.zero;
        // Computing target from the same touch gives zero displacement: x becomes cameraOrigin.x
        // and y keeps its old value.
        target = GetTargetFromTouch(touchPosition);

        MinimapScroll = false;
    }
    

    private void UpdateScroll(Vector2 touchPosition)
    {
        SetTarget(GetTargetFromTouch(touchPosition));

        MinimapScroll = false;
    }

    private Vector2 GetTargetFromTouch(Vector2 touchPosition)
    {
        // Dragging right moves the camera left. For example, origin x 10, a 50 px drag and scale
        // 0.02 give 10 - 1 = 9.
        return new Vector2(cameraOrigin.x - (touchPosition.x - screenOrigin.x) * scale, target.y);
    }

    /// <summary>
    /// Velocity is smoothed toward the target's change per second so coasting can continue after
    /// release. With deltaTime 0.02, lerpTime is 0.2 and current closes 20% of the gap; Lerp clamps
    /// at 1 from deltaTime 0.1 upward.
    /// </summary>
    private void SetTarget(Vector2 pos)
    {
        float lerpTime = deltaTime * 10;
        if (deltaTime > 0.0001f){
            velocity = Vector2.Lerp(velocity, (pos - target) / deltaTime, lerpTime);
        }else{
            velocity = Vector2.zero;
        }
        target = pos;
        current = Vector2.Lerp(current, target, lerpTime);
        
    }

    private bool UpdateMinimap(InputManager.Touch touch)
    {
        return false;
    }

    /// <summary>
    /// Order matters. Timing comes first, then input, then cancelling the follow target on input,
    /// then one of chase, coast or deselect, and finally placement.
    /// </summary>
    public void ManualUpdate()
    {
        deltaTime = Mathf.Max(Time.deltaTime, Time.realtimeSinceStartup - lastTime);
        lastTime = Time.realtimeSinceStartup;

        bool wasInputEvent = false;
        MinimapInput = false;

        if (!The.ui.IsCameraLocked)
        {
            // Runs before the single-pointer loop; its touches are tagged TwoFingerScroll, which
            // UpdateScroll does not claim.
            UpdateTwoFingersScroll(ref wasInputEvent);

            foreach (InputManager.Touch touch in The.gameLogic.inputManager.Touches)
            {
                // The loop ends at the first touch whenever UpdateScroll claims it or
                // UpdateMinimap returns false.
                if (UpdateScroll(touch, ref wasInputEvent) || !UpdateMinimap(touch))
                {
                    break;
                }
            }
            if (wasInputEvent)
            {
                CancelFollowTarget();
            }
        }
        if (!MinimapInput && MinimapScroll) {
            velocity = Vector2.zero;
        }

        if (HasFollowTarget())
        {
            UpdateTargetedCamera();
        }
        else if (!wasInputEvent)
        {
            UpdateInertialCamera();
        }
        else {
            // Input happened this frame and nothing is followed: the selected building is cleared
            // and the camera does not coast.
            The.ui.CurrentSelectedBuilding = null;
        }

        // Runs even when the camera is locked, so per-node size, angle and offset still apply.
        SetCameraPosition(current);
    }

    /// <summary>
    /// Precondition: a follow target exists. GetWantTarget may itself switch cameraKind or change
    /// the speed settings before the state checks below.
    /// </summary>
    private void UpdateTargetedCamera()
    {
        target = GetWantTarget();
        if (cameraKind == CameraKind.Free)
        {
            velocity = Vector2.zero;
            cameraKind = CameraKind.MoveToTarget;
            FlyVelocity = FlyVelocityAttachTo;
            VelocityPower = FlyVelocityPower;
        }

        if (cameraKind == CameraKind.MoveToTarget)
        {
            // For example, distance 3, power 2 and FlyVelocity 1 give (3 + 2)^2 = 25 units/s
            // toward the target, never less than 0.1.
            float distance = Mathf.Abs(target.x - current.x);
            velocity.x = Mathf.Sign(target.x - current.x)
                * Mathf.Max(0.1f, Mathf.Pow(distance + 2, VelocityPower))
                *FlyVelocity;
            velocity.x += MonsterSpeed;
            
            // y closes its whole gap per second, an exponential approach rather than the x
            // formula.
            velocity.y = target.y - current.y;

            float lastX = current.x;
            current += velocity * deltaTime;

            if (Mathf.Sign(lastX - target.x) != Mathf.Sign(current.x - target.x)) // проскочили цель
            {
                cameraKind = CameraKind.OnTarget;
                velocity = Vector2.zero;
                current = target;
            }
        }

        // Within 0.03 units the camera counts as arrived.
        if (Mathf.Abs(current.x - target.x) < 0.03f)
        {
            cameraKind = CameraKind.OnTarget;
        }

        if (cameraKind == CameraKind.OnTarget)
        {
            // Pinning makes the camera track the target rigidly from now on.
            current = target;
        }
    }

    /// <summary>
    /// Used only with no follow target and no input this frame. For example, at dt 0.02 a speed of
    /// 20 loses 0.04, while a speed of 10 loses 0.3.
    /// </summary>
    private void UpdateInertialCamera()
    { 
        current += velocity * deltaTime;

        if (Mathf.Abs(velocity.x) > CameraFrictionLimit)
        {
            friction = CameraFrictionSmall;
        }
        else
        {
            friction = CameraFrictionBig;
        }

        velocity -= velocity * friction * deltaTime;
    }

    /// <summary>
    /// Precondition: FollowMonster or FollowTransform is set. For a monster it also adjusts
    /// cameraKind and speed to frame it ahead of, or behind, its facing.
    /// </summary>
    private Vector2 GetWantTarget() {
        if (FollowMonster != null)
        {
            var dir = FollowMonster.graphTraveler.graphPosition.GetDirection();
            if (dir != MonsterDirection)
            {
                MonsterDirection = dir;
                // Facing away from its default target starts the back-offset timer; otherwise the
                // camera re-chases gently using the forward-offset settings.
                if (!FollowMonster.IsLookingToDefaultTarget())
                {
                    startGoBack = Time.time;
                }
                else
                {
                    MonsterDirectionFloat = MonsterDirection == GraphDirection.Left ? -1 : 1;
                    cameraKind = CameraKind.MoveToTarget;
                    FlyVelocity = ForwardOffsetVelocity;
                    VelocityPower = ForwardOffsetVelocityPower;
                }
            }

            // While this holds, each frame forces MoveToTarget again, so the camera keeps easing
            // rather than staying locked.
            if (!FollowMonster.IsLookingToDefaultTarget() && (Time.time - startGoBack > BackOffsetTime))
            {
                MonsterDirectionFloat = MonsterDirection == GraphDirection.Left ? -1 : 1;
                // For example, orthographicSize 5 and aspect 1.6 give a half-width of 8, so the
                // back offset is 1.6 units and the forward offset is 4 units, signed by direction.
                monsterOffset = new Vector3(BackOffset * The.camera.orthographicSize * The.camera.aspect * MonsterDirectionFloat, 0, 0);
                cameraKind = CameraKind.MoveToTarget;
                FlyVelocity = BackOffsetVelocity;
                VelocityPower = BackOffsetVelocityPower;
            }
            else {
                monsterOffset = new Vector3(ForwardOffset * The.camera.orthographicSize * The.camera.aspect * MonsterDirectionFloat, 0, 0);
            }

            Vector3 targetPosition;

            if (FollowMonster.graphTraveler.enabled)
            {
                targetPosition = FollowMonster.graphTraveler.WorldPosition;
                MonsterSpeed = FollowMonster.graphTraveler.GetVelocityX();
            }
            else {
                MonsterSpeed = 0;
                // When the monster is off the graph, its transform is followed with a slow chase.
                cameraKind = CameraKind.MoveToTarget;
                targetPosition = FollowMonster.transform.position;
                FlyVelocity = DetachedVelocity;
                VelocityPower = DetachedVelocityPower;
            }

            return targetPosition + monsterOffset;

        }else {
            MonsterSpeed = 0;
            return FollowTransform.transform.position;
        }
    }

    private bool HasFollowTarget() {
        return FollowMonster != null || FollowTransform != null;
    }

    private void CancelFollowTarget() {
        FollowMonster = null;
        FollowTransform = null;
    }
    private void SetCameraPosition(Vector2 newPosition)
    {
        // Projects x onto the nearest graph position, then blends the per-node camera settings of
        // its two nodes a and b by travel.
        GraphPosition nearestPosition = graph.GetNearestPositionByX(newPosition.x);
        float followK = Mathf.Lerp(nearestPosition.a.CameraFollowK, nearestPosition.b.CameraFollowK, nearestPosition.travel);
        Vector3 followBias = Vector3.Lerp(nearestPosition.a.CameraFollowBias, nearestPosition.b.CameraFollowBias, nearestPosition.travel);
        float cameraSize = Mathf.Lerp(nearestPosition.a.CameraSize, nearestPosition.b.CameraSize, nearestPosition.travel);
        Vector3 cameraAngle = Vector3.Lerp(nearestPosition.a.CameraAngle, nearestPosition.b.CameraAngle, nearestPosition.travel);

        Vector3 pos = nearestPosition.GetGraphPosition();
        Vector3 pos3 = pos;
        // followK 0 keeps the graph's height and 1 uses the requested y.
        pos3.y = Mathf.Lerp(pos.y, newPosition.y, followK);
        // Keeps the view edges inside the track. For example, LeftLimit 0, size 5 and aspect 1.6
        // give a minimum x of 8.
        pos3.x = Mathf.Clamp(pos3.x, GetLeftLimit(cameraSize), GetRightLinit(cameraSize));
         
        The.camera.transform.position = pos3 + new Vector3(cameraOffset.x, cameraOffset.y) + followBias;

        float newCameraSize = cameraSize * Mathf.Lerp(1, GlobalSetup.CameraScaleForPhones, UI.PhoneK);
        // Screen resizing is triggered only when the size actually changes.
        if (Math.Abs(The.camera.orthographicSize  - newCameraSize) > 0.0001f) {
            The.camera.orthographicSize = newCameraSize;
            GuiBase.ResizeScreen();
        }
        The.camera.transform.rotation = Quaternion.Euler(cameraAngle);

        }
    private float GetRightLinit(float cameraSize){
        return RightLimit - cameraSize * The.camera.aspect;
    }

    private float GetLeftLimit(float cameraSize){
        return LeftLimit + cameraSize * The.camera.aspect;
    }

    /// <summary>
    /// Restarts the chase unless the camera is already pinned to this same monster; it also clears
    /// any transform target.
    /// </summary>
    internal void FollowHero(Monster newTarget, float FlySpeed = FlyVelocityAttachTo, float velocityPower = FlyVelocityPower)
    {
        The.ui.CurrentSelectedBuilding = null;
        if (FollowMonster != newTarget || cameraKind != CameraKind.OnTarget)
        {
            cameraKind = CameraKind.MoveToTarget;
            FlyVelocity = FlySpeed;
            VelocityPower = velocityPower;
        }
        FollowMonster = newTarget;
        FollowTransform = null;
    }

    /// <summary>
    /// Same rules as FollowHero, but for a transform; it also clears the monster target.
    /// </summary>
    internal void Follow(Transform newTarget, float scrollSpeed, float power)
    {
        The.ui.CurrentSelectedBuilding = null;
        if (FollowTransform != newTarget || cameraKind != CameraKind.OnTarget) {
            cameraKind = CameraKind.MoveToTarget;
            FlyVelocity = scrollSpeed;
            VelocityPower = power;
        }
        FollowTransform = newTarget;
        FollowMonster = null;
    }


    /// <summary>
    /// True when the second touch has just begun while the first is starting, held or moving,
    /// meaning the pair has just formed.
    /// </summary>
    private static bool IsTwoFingerScrollBegun(
        InputManager.Touch touch1,
        InputManager.Touch touch2
        )
    {

        return 
            touch1.phase == TouchPhase.Began 
                && touch2.phase == TouchPhase.Began
            || touch1.phase == TouchPhase.Stationary
                && touch2.phase == TouchPhase.Began
            || touch1.phase == TouchPhase.Moved
                && touch2.phase == TouchPhase.Began
            ;
    }

    public delegate bool ProcessBookDelegate(InputManager.Touch touch);

    private Vector2 GetTwoFingerScrollMidpoint(
        InputManager.Touch touch1,
        InputManager.Touch touch2
        )
    {
        return Vector2.Lerp(touch1.position, touch2.position, 0.5f);
    }

    /// <summary>
    /// Test all touches with the given process book
    /// </summary>
    /// <param name="touches">touches to process</param>
    /// <param name="action">Default process book</param>
    /// <returns>true if the process book accepts every touch</returns>
    private bool AllTouchesSuits(
        System.Collections.Generic.List<InputManager.Touch> touches,
        ProcessBookDelegate action
        )
    {
        foreach (InputManager.Touch touch in touches) {
            if (action(touch)==false) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Only exactly two touches, both free or hero-move or already two-finger, are considered.
    /// Their midpoint drives the same BeginScroll/UpdateScroll path as one pointer.
    /// </summary>
    private void UpdateTwoFingersScroll(ref bool wasInputEvent)
    {
        System.Collections.Generic.List<InputManager.Touch> touches
            = The.gameLogic.inputManager.Touches;

        if (touches.Count == 2)
        {
            if (AllTouchesSuits(touches, (touch) => {
                return touch.usage == TouchUsage.Free 
                    || touch.usage == TouchUsage.TwoFingerScroll
                    || touch.usage == TouchUsage.HeroMove
                ;
            }))
            {
               // Set before the start-time check, so any such pair cancels following even if it
               // does not scroll.
               wasInputEvent = true;
               InputManager.Touch t0 = touches[0];
               InputManager.Touch t1 = touches[1];
                // Fingers that land 0.05 s or more apart are not treated as a two-finger scroll.
                if (Mathf.Abs(t0.started - t1.started)<0.05f)
                {
                    InputManager.SetTouchUsage(t0, TouchUsage.TwoFingerScroll);
                    InputManager.SetTouchUsage(t1, TouchUsage.TwoFingerScroll);
                 
                    Vector2 screenPosition = GetTwoFingerScrollMidpoint(t0, t1);

                    if (IsTwoFingerScrollBegun(t0, t1))
                    {
                        BeginScroll(screenPosition);
                    }
                    else
                    {
                        UpdateScroll(screenPosition);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Shakes locally and, in network games, asks other clients to do the same.
    /// </summary>
    public void Shake(float duration, float power) {
        StartCoroutine(ShakeCoroutine(duration, power));
        if (NetworkLogic.IsNetworkGame()) {
            networkView.RPC("ShakeRPC", RPCMode.Others, duration, power);
        }
    }

    [RPC]
    public void ShakeRPC(float duration, float power)
    {
        // Plays locally only, with no rebroadcast.
        StartCoroutine(ShakeCoroutine(duration, power));
    }

    /// <summary>
    /// Sends the offset off at a random speed of up to 10 * power. When it passes 0.4 * power it
    /// reverses and steps back, bouncing until the timer ends. ResetOffset then clears any x
    /// offset, including one from an overlapping shake.
    /// </summary>
    private IEnumerator ShakeCoroutine(float duration, float power) {
        Timer t = new Timer(duration);
        Vector2 shakeVelocity = UnityEngine.Random.insideUnitCircle * 10* power;
        while (!t.IsEnded()) { 
            cameraOffset += shakeVelocity * Time.deltaTime;
            if (cameraOffset.magnitude > 0.4f * power) {
                shakeVelocity = -shakeVelocity;
                cameraOffset += shakeVelocity * Time.deltaTime;
            }
            yield return null;
        }
        ResetOffset();
    }
}
