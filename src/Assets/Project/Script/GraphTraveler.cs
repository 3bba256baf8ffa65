/*
 * Moves a unit along a graph of Nodes and mirrors that movement to other network peers. The
 * position is a GraphPosition (endpoint nodes a and b plus a travel value). Each frame Update
 * advances it by speed times delta time through graph.GetShiftedPosition and turns it into a world
 * transform with offset added. Setup calls ManualAwake, then ManualStart. Start, stop, turn and
 * entering a new edge call SynchronizePosition, whose RPC makes the receiving peer replay the same
 * StartMove or StopMove calls. Coroutines raise and lower the vertical offset, and rotation
 * follows a look direction according to the volume kind.
 */
using System;
using UnityEngine;
using System.Collections;
using ModifyPower;

public class GraphTraveler : Script {
	/// <summary>
	/// IsOnSpawnEdge returns true only for edges that touch the spawn node and are strictly shorter
	/// than this length.
	/// </summary>
	const float SpawnEdgeMaxLength = 2.5f;

	//graph position
	GraphPosition _graphPosition;
	/// <summary>
	/// When set, WalkToNextNode re-chooses the heading toward it every frame and passes it to
	/// GetShiftedPosition. Null means free movement in WantDirection.
	/// </summary>
	GraphPosition? TargetPosition;
	/// <summary>
	/// Graph point without offset. UpdatePosition refreshes it only while graphPosition.b is
	/// non-null.
	/// </summary>
	internal Vector3 WorldPosition { get; private set; }
	public GraphDirection WantDirection { get; private set; }

	/// <summary>
	/// Supplies Speed, VisionRange, IgnoreTeleports, AlignHorizontally and RotationSpeed.
	/// ManualAwake clears it, so it must be assigned again before ManualStart.
	/// </summary>
	internal UnitLevelConfig config;

	//0 - walk, 1 - break, 2 - other
	public enum State : int {
		Walk = 0,
		Idle,
		Other
	}

	internal LivingCreature attackable;
	internal Vector3 lookTarget;
	internal Vector3 offset;
	internal bool AllowRotation;
	internal Monster monster;
	internal Shadow shadow;

	internal PlayerClass player;
	internal PlayerGraph graph;

	//real direction 
	public Vector3 RealDirection { get; private set; }

	/// <summary>
	/// Walk advances along the graph in Update. Idle skips walking but still teleports and looks.
	/// Other skips both, yet position, vision and icon visibility still update.
	/// </summary>
	public State state = State.Walk;

	/// <summary>
	/// Base speed with multiplying modifiers. GetSpeed multiplies it by the speed factor of the
	/// current graph position.
	/// </summary>
	internal mfloat Speed;
	/// <summary>
	/// The setter keeps edge membership in step: when the edge changes, this traveler is removed
	/// from the old edge and added to the new one. Position changes should therefore use this
	/// property, and value.Edge must be non-null whenever it differs.
	/// </summary>
	internal GraphPosition graphPosition {
		get {
			return _graphPosition;
		}
		private set {
			if (_graphPosition.Edge != value.Edge) {
				if (_graphPosition.Edge != null) {
					_graphPosition.Edge.Remove(this);
				}
				value.Edge.Add(this);
			}
			_graphPosition = value;
		}
	}

	internal Transform icon;

	/// <summary>
	/// MoveForward sets this. If nothing sets it again before the next Update, non-automatic
	/// walking stops, because Update clears it every Walk frame.
	/// </summary>
	bool walkedLastFrame = false;

	/// <summary>
	/// True while movement started by a StartMove overload continues without per-frame input.
	/// </summary>
	internal bool moveAutomatic = false;
	/// <summary>
	/// Direction stored by LookAt. Update reapplies it on its throttled frames while the creature
	/// is alive, so the Slerp keeps easing toward it.
	/// </summary>
	Vector3? LookToDirectionAutomatic;

	/// <summary>
	/// Return the 2D or 3D mode of travler.
	/// Note: if it is 2D, then significance can have only
	/// x axis and y axis.
	/// </summary>
	/// <value>The kind of the volume.</value>
	internal VolumeKind volumeKind = VolumeKind._3D;
	/// <summary>
	/// Gets a value indicating whether this instance is 2D.
	/// </summary>
	/// <value><c>true</c> if this instance is 2D; otherwise, <c>false</c>.</value>
	internal bool Is2D = false;

	/// <summary>
	/// Gets or sets the delegate for action after stop event.
	/// It is invoke when stop event happen. If you want derived event 
	/// overrided, then return false.
	/// </summary>
	/// <value>The on stop.</value>
	internal Func<GraphTraveler, bool> OnStop = null;

	#region Init

	/// <summary>
	/// Guards the component lookups so repeated ManualAwake calls on a reused object perform them
	/// only once.
	/// </summary>
	bool onceAwakeCalleed = false;

	public void OnceAwake() {
		shadow = GetComponentInChildren<Shadow>();
		attackable = GetComponent<LivingCreature>();
		monster = GetComponent<Monster>();
	}

	/// <summary>
	/// Resets per-life state for reuse. ManualStart then reads config.Speed, and through
	/// ResetPosition it also reads player.DefaultDirection, so both must be assigned in between.
	/// </summary>
	public void ManualAwake() {
		if (!onceAwakeCalleed) {
			OnceAwake();
			onceAwakeCalleed = true;
		}
		config = null;
		player = null;
		graph = null;
		state = State.Walk;
		_graphPosition = new GraphPosition();
		WantDirection = GraphDirection.Left;
		TargetPosition = null;
		lookTarget = new Vector3();
		offset = new Vector3();
		AllowRotation = false;
		//other
		Speed = null;
		walkedLastFrame = false;
		moveAutomatic = false;
		LookToDirectionAutomatic = null;
		volumeKind = VolumeKind._3D;
		Is2D = false;
		OnStop = null;
	}

	/// <summary>
	/// Is2D becomes true for every non-3D kind. graph and offset are set before ResetPosition,
	/// because it reads graph and UpdatePosition adds offset. The new position is then broadcast
	/// before Speed is built from config.
	/// </summary>
	internal void ManualStart(PlayerGraph pgraph, Node spawn, Vector3 vectorOffset, VolumeKind _volumeKind) {
		volumeKind = _volumeKind;
		Is2D = volumeKind != VolumeKind._3D;
		graph = pgraph;
		offset = vectorOffset;
		ResetPosition(spawn);
		SynchronizePosition();
		Speed = new mfloat(config.Speed, MMode.MultiplyAll);
		UpdateShadow();
	}
	#endregion

	#region Minimap
	/// <summary>
	/// The icon is created only on the first call, so later calls with another name keep the
	/// existing icon. Any exception is logged rather than thrown.
	/// </summary>
	public void SetIcon(string iconName) {
		try {
			if (icon == null) {
				icon = The.ui.minimapPanel.AddIcon(iconName);
				UpdateIconPosition();
				UpdateIconVisibility();
			}
		} catch (Exception ex) {
			Debug.LogError(this + ex.ToString());
		}
	}
	#endregion

	#region Position
	/// <summary>
	/// A null spawn falls back to graph.Spawn. The direction returned by GetStartPosition is
	/// discarded, and WantDirection comes from the player's default. The facing is flattened to the
	/// XZ plane so LookAt only yaws the unit.
	/// </summary>
	public void ResetPosition(Node spawn = null) {
		GraphDirection outDirection;
		graphPosition = graph.GetStartPosition(out outDirection, spawn ?? graph.Spawn);
		WantDirection = player.DefaultDirection;
		UpdatePosition();
		Vector3 direction = RealDirection;
		direction = new Vector3(direction.x, 0, direction.z);
		if (AllowRotation) {
			//3d
			transform.LookAt(transform.position + direction);		
		}
	}
	#endregion

	#region Update
	void Update() {
		if (state == State.Walk) {
			WalkToNextNode();
			if (!walkedLastFrame && !moveAutomatic) {
				StopMove();
			}
			walkedLastFrame = false;
		}
		if (state != State.Other) {
			// Throttle: with DelayScale 3 this block runs only on frames 0, 3, 6 and so on; with 1
			// it runs every frame.
			if (QualityDetection.DelayScale == 1 || Time.frameCount % QualityDetection.DelayScale == 0) {
				//teleport
				if (graph.IsTeleport(graphPosition.a)) {
					if (graph.IsTeleport(graphPosition.b)) {
						SetGraphPosition(graph.DoTeleport(graphPosition.a));
					}
				}
				if (LookToDirectionAutomatic != null && attackable.IsAlive()) {
					LookToDirectionRaw(LookToDirectionAutomatic);
				}
			}
		}
		UpdatePosition();
		if (state == State.Walk) {
			UpdateIconPosition();
		}
		UpdateVision();
		UpdateIconVisibility();
	}

	public void UpdateIconPosition() {
		The.ui.minimapPanel.UpdateIconPosition(icon, transform);
	}

	void UpdateIconVisibility() {
		The.ui.minimapPanel.UpdateIconVisibility(icon, attackable);
	}
	#endregion

	#region Moving
	/// <summary>
	/// A negative distance flips the direction, and gp is the current position oriented along it.
	/// For example, -3 with Right walks Left 3 units. If the walk hits a graph end, the result is
	/// extrapolated in a straight line from WorldPosition along gp's direction, so it can lie off
	/// the graph.
	/// </summary>
	public Vector3 GetFakeShiftedPosition(float distance, GraphDirection shiftDirection) {
		bool outReachedEnd;
		GraphDirection direction = distance > 0 ? shiftDirection : Graph.GetInversed(shiftDirection);
		GraphPosition gp = direction == graphPosition.GetDirection() ? graphPosition : graphPosition.GetInversed();
		GraphPosition position = graph.GetShiftedPosition(gp, direction, Mathf.Abs(distance), null, true, null, out outReachedEnd);
		if (outReachedEnd) {
			return WorldPosition + (gp.GetRealDirection() * Mathf.Abs(distance));
		} else {
			return position.GetGraphPosition();
		}
	}

	/// <summary>
	/// Uses the same direction handling as GetFakeShiftedPosition, but returns whatever position
	/// the graph stops at and ignores the reached-end flag.
	/// </summary>
	public GraphPosition GetShiftedPosition(float distance, GraphDirection shiftDirection) {
		bool outReachedEnd;
		GraphDirection direction = distance > 0 ? shiftDirection : Graph.GetInversed(shiftDirection);
		GraphPosition gp = direction == graphPosition.GetDirection() ? graphPosition : graphPosition.GetInversed();
		return graph.GetShiftedPosition(gp, direction, Mathf.Abs(distance), null, true, null, out outReachedEnd);
	}

	/// <summary>
	/// The step is deltaTime times GetSpeed, e.g. 0.02 s × 5 = 0.1 units. OnStop can return false
	/// to keep moving after an end is reached. A sync is sent only when node a changes, not every
	/// frame.
	/// </summary>
	void WalkToNextNode() {
		var distance = Time.deltaTime * GetSpeed();
		bool outReachedEnd;
		Node last = graphPosition.a;
		if (TargetPosition != null) {
			CalculateDirectionToTarget();
		}
		graphPosition = graph.GetShiftedPosition(graphPosition, WantDirection, distance, TargetPosition, !config.IgnoreTeleports, this, out outReachedEnd);
		if (outReachedEnd) {
			bool notcancel = true;
			if (OnStop != null) {
				notcancel = OnStop(this);
			}
			if (notcancel) {
				StopMove();
			}
		}
		if (last != graphPosition.a) {
			SynchronizePosition();
		}
	}

	/// <summary>
	/// lookTarget is the far node b plus offset. The transform always gets offset added, so flying
	/// heights show even when b is null.
	/// </summary>
	internal void UpdatePosition() {
		if (graphPosition.b != null) {
			lookTarget = graphPosition.b.position + offset;
			WorldPosition = graphPosition.GetGraphPosition();
			RealDirection = graphPosition.GetRealDirection();
		}
		transform.position = WorldPosition + offset;
	}

	internal void UpdateShadow() {
		if (shadow != null) {
			shadow.ManualUpdate(WorldPosition.y);
		}
	}

	/// <summary>
	/// Uses the argument, which shadows the property, and adds the traveler's offset to it.
	/// </summary>
	internal Vector3 GetRealPosition(GraphPosition graphPosition) {
		return offset + graphPosition.GetGraphPosition();
	}

	void UpdateVision() {
		player.Vision.UpdateVision(transform, config.VisionRange);
	}

	/// <summary>
	/// Marks this frame as walked, so Update's stop check lets movement continue.
	/// </summary>
	void MoveForward() {
		state = State.Walk;
		walkedLastFrame = true;
	}

	void StartMove() {
		MoveForward();
		SynchronizePosition();
	}

	/// <summary>
	/// On the same edge, the traveler just faces the target point. Otherwise the two graph
	/// distances decide whether graphPosition is inverted.
	/// </summary>
	void CalculateDirectionToTarget() {
		float forwardDistance, backDistance;
		if (TargetPosition.Value.IsSameEdge(graphPosition)) {
			graphPosition = graphPosition.LookTo(Graph.GetDirection(WorldPosition, TargetPosition.Value.GetGraphPosition()));
			return;
		}
		forwardDistance = graph.GetDistanceToTargetGoindForward(graphPosition, TargetPosition.Value);
		backDistance = graph.GetDistanceToTargetGoingBack(graphPosition, TargetPosition.Value);
		ChooseForwardOrBack(backDistance, forwardDistance);
	}

	/// <summary>
	/// NaN means that direction cannot reach the target. The position is inverted when only going
	/// back reaches it, or when back is shorter by more than 0.01. Example: back 4.0 and forward
	/// 4.5 inverts; back 4.495 and forward 4.5 keeps forward. On a tie within 0.0001, it inverts
	/// only when travel is 1.
	/// </summary>
	void ChooseForwardOrBack(float back, float forward) {
		if (!float.IsNaN(back) && !float.IsNaN(forward) &&
			Mathf.Abs(back - forward) < 0.0001f)
			{
				if (Mathf.Abs(graphPosition.travel - 1) < 0.0001f)
				{// если они равны, то выбираем назад. Так делать нельзя, потому что travel будет - и тогда назад не доедут
					graphPosition = graphPosition.GetInversed();
				}
			} else if (
						(!float.IsNaN(back) && float.IsNaN(forward))
						|| (!float.IsNaN(back) && !float.IsNaN(forward) && (back + 0.01f) < forward)
				      )
		{
			graphPosition = graphPosition.GetInversed();
		}
	}

	/// <summary>
	/// Returns early when already moving automatically in this direction with no target, which
	/// avoids a redundant RPC. Otherwise it clears any target, turns, and syncs.
	/// </summary>
	internal void StartMove(GraphDirection newDirection) {
		if (WantDirection == newDirection && moveAutomatic && TargetPosition == null) {
			return;
		}
		moveAutomatic = true;
		TargetPosition = null;
		Turn(newDirection);
		StartMove();
	}

	/// <summary>
	/// Drops the target but keeps moving in the current WantDirection.
	/// </summary>
	public void CancelMoveToPosition() {
		StartMove(WantDirection);
	}
	/// <summary>
	/// Note that target position belong the edges that attach to You.
	/// If target is far-far away, then You can stop during trip
	/// without change You target position.
	/// </summary>
	/// <param name="targetPosition">Target position.</param>
	internal void StartMove(GraphPosition targetPosition) {
		moveAutomatic = true;
		TargetPosition = targetPosition;
		// The heading is computed before StartMove, so the synced position already carries the new
		// orientation.
		CalculateDirectionToTarget();
		StartMove();
	}

	/// <summary>
	/// Note that target position belong the edges that attach to You.
	/// If target is far-far away, then You can stop during trip
	/// without change You target position.
	/// </summary>
	/// <param name="targetPosition">Target position.</param>
	internal void ScheduleMove(GraphPosition targetPosition) {
		// Only stores the target, with no state change or sync. It takes effect on the next
		// WalkToNextNode while walking.
		TargetPosition = targetPosition;
	}

	/// <summary>
	/// Syncs only when the direction actually changes.
	/// </summary>
	internal void Turn(GraphDirection newDirection) {
		if (WantDirection != newDirection) {
			TurnRaw(newDirection);
			SynchronizePosition();
		}
	}

	/// <summary>
	/// Inverts graphPosition so its orientation matches WantDirection, without any network sync.
	/// </summary>
	internal void TurnRaw(GraphDirection newDirection) {
		WantDirection = newDirection;
		if (graphPosition.GetDirection() != WantDirection) {
			graphPosition = graphPosition.GetInversed();
		}
	}

	/// <summary>
	/// Sends a sync only if the traveler was walking or moving automatically.
	/// </summary>
	internal void StopMove() {
		if (state == State.Walk || moveAutomatic) {
			state = State.Idle;
			moveAutomatic = false;
			SynchronizePosition();
		}
	}

	/// <summary>
	/// Offset is subtracted, so a lifted unit snaps to the graph point beneath it.
	/// </summary>
	public void AttachToGraph() {
		graphPosition = graph.GetNearestPosition(transform.position - offset, WantDirection);
	}

	#endregion

	#region Network
	/// <summary>
	/// Only the network owner sends. A missing target is encoded as ids -1 and travel 0. Nodes a
	/// and b must be non-null.
	/// </summary>
	void SynchronizePosition() {
		if (attackable != null && attackable.IsNetworkOwner) {
			networkView.RPC("ReceivePositionRPC",
				RPCMode.Others,
				graphPosition.a.Id,
				graphPosition.b.Id,
				graphPosition.travel,
				(int)WantDirection,
				moveAutomatic,
				TargetPosition != null ? TargetPosition.Value.a.Id : -1,
				TargetPosition != null ? TargetPosition.Value.b.Id : -1,
				TargetPosition != null ? TargetPosition.Value.travel : 0f);
		}
	}

	/// <summary>
	/// Rebuilds the position from node ids. A target takes priority when movement is automatic,
	/// then a plain direction, and otherwise the traveler stops. A further re-broadcast happens
	/// only if this peer is the network owner.
	/// </summary>
	[RPC]
	void ReceivePositionRPC(int a, int b, float travel, int fdirection, bool fmoveAutomatic, int targeta, int targetb, float targettravel) {
		graphPosition = The.Graph.GetPosition(a, b, travel);
		if (targeta >= 0 && fmoveAutomatic) {
			GraphPosition targetPosition = The.Graph.GetPosition(targeta, targetb, targettravel);
			StartMove(targetPosition);
		} else if (fmoveAutomatic) {
			StartMove((GraphDirection)fdirection);
		} else {
			StopMove();
		}
	}

	internal void LookToDirectionRaw(Vector3? directionVector) {
		var euler = transform.rotation.eulerAngles;
		if ((directionVector == null) || (directionVector.Value == Vector3.zero)) {
			//to edge direction
			if ((volumeKind) != VolumeKind._2DTwoSided) {
				transform.rotation=Quaternion.Euler(euler.x, 90, 0);
			} else if (volumeKind != VolumeKind._2DOneSided) {
				transform.rotation=Quaternion.Euler(euler.x, 90, 0);
				transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, Mathf.Abs(transform.localScale.z));
			} else {
				// 2D mode
				transform.rotation=Quaternion.identity;
			}
			return;
		} else {
			// looks to point
			if (volumeKind == VolumeKind._2DTwoSided) {
				// Two-sided 2D picks a yaw of 90 or 270 from the sign of x. One-sided 2D keeps yaw
				// 90 and mirrors through the sign of localScale.z. A dead zone of ±0.0001 around
				// zero keeps the current sign.
				transform.rotation=(directionVector.Value.x > 0 ? Quaternion.Euler(euler.x, 90, 0) : Quaternion.Euler(euler.x, 270, 0));
			} else if (volumeKind == VolumeKind._2DOneSided) {
				transform.rotation=Quaternion.Euler(euler.x, 90, 0);
				float p_lscz = Mathf.Abs(transform.localScale.z);
				float q_lscz;
				if (directionVector.Value.x > 0.0001f) {
					q_lscz = p_lscz;
				} else if (directionVector.Value.x < -0.0001f) {
					q_lscz = -p_lscz;
				} else {
					q_lscz = transform.localScale.z;
				}
				transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, q_lscz);
			}
		}
		// The up axis is tilted to the normal of the edge in the XY plane, flipped to point
		// upward. The look direction is forced to ±X in 2D modes. Slerp by RotationSpeed ×
		// deltaTime eases the rotation in over several frames.
		if (config.AlignHorizontally) {
			Vector3 norm = Vector3.Cross((graphPosition.b.position - graphPosition.a.position).normalized, Vector3.forward);
			if (norm.y < 0) {
				norm = -norm;
			}
			Vector3 dir = directionVector.Value;
			if (volumeKind == VolumeKind._2DOneSided) {
				dir = new Vector3(1,0,0);
			} else if (volumeKind == VolumeKind._2DTwoSided) {
				dir = (dir.x > 0 ? new Vector3(1, 0, 0) : new Vector3(-1, 0, 0));
			}
			Quaternion look = transform.rotation;
			look.SetLookRotation(dir);
			Quaternion diff = Quaternion.FromToRotation(look * Vector3.up, norm);
			look = diff * look;
			transform.rotation = Quaternion.Slerp(transform.rotation, look, config.RotationSpeed * Time.deltaTime);
		} else {
			// In 3D without alignment, only yaw is applied. A purely vertical direction leaves the
			// rotation unchanged.
			if (!Is2D) {
				Vector3 forxz = directionVector.Value;
				forxz.y = 0;
				
				if (forxz != Vector3.zero) {
					Quaternion look = transform.rotation;
					look.SetLookRotation(forxz);
					transform.rotation = Quaternion.Slerp(transform.rotation, look, config.RotationSpeed * Time.deltaTime);
				}
			}
		}
	}

	/// <summary>
	/// Ignored unless AllowRotation is set. The RPC and rotation happen only when the direction
	/// from the current transform position differs from the stored one.
	/// </summary>
	internal void LookAt(Vector3 position) {
		if (!AllowRotation) {
			return;
		}
		Vector3 direction = position - transform.position;
		if (!LookToDirectionAutomatic.HasValue ||
			LookToDirectionAutomatic.Value != direction) {
			if (attackable.IsNetworkOwner) {
				networkView.RPC("ReceiveLookAtRPC", RPCMode.Others, position);
			}
			LookToDirectionAutomatic = direction;
			LookToDirectionRaw(LookToDirectionAutomatic);
		}
	}

	[RPC]
	void ReceiveLookAtRPC(Vector3 direction) {
		LookAt(direction);
	}

	/// <summary>
	/// Update stops reapplying the direction, and the current rotation stays as it is.
	/// </summary>
	internal void StopLookAt() {
		LookToDirectionAutomatic = null;
	}

	#endregion

	#region Properties
	/// <summary>
	/// Zero unless moving automatically; the x component of speed along the edge's real direction.
	/// </summary>
	public float GetVelocityX() {
		if (moveAutomatic) {
			return GetSpeed() * graphPosition.GetRealDirection().x;
		}
		return 0;
	}

	public Vector3 GetVelocity() {
		if (moveAutomatic) {
			return GetSpeed() * RealDirection;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Example: Speed 4 with a position factor of 0.5 gives 2.
	/// </summary>
	internal float GetSpeed() {
		return Speed.GetValue()
		       * graphPosition.GetSpeedK()
		       ;
	}
	#endregion

	#region Small Distance Sector

	/// <summary>
	/// Inclusive straight-line distance from the graph point, ignoring offset.
	/// </summary>
	public bool IsWithinOnOneEdge(Vector3 position, float distance) {
		return Vector3.Distance(WorldPosition, position) <= distance;
	}
	#endregion

	#region Status Effects

	/// <summary>
	/// The owner forwards the call, and each peer runs its own coroutine.
	/// </summary>
	public void Fly(float timeToFly = 2, float liftSpeed = 1) {
		if (attackable != null && attackable.IsNetworkOwner) {
			networkView.RPC("FlyRPC", RPCMode.Others, timeToFly, liftSpeed);
		}
		StartCoroutine(StartFlyRoutine(timeToFly, liftSpeed));
	}

	/// <summary>
	/// Waits a frame first, then raises offset.y by liftSpeed units per second; 2 s at speed 1
	/// lifts about 2 units.
	/// </summary>
	IEnumerator StartFlyRoutine(float timeToFly, float liftSpeed) {
		float landTime = Time.time + timeToFly;
		while (landTime >= Time.time) {
			yield return null;
			offset = new Vector3(offset.x, offset.y + Time.deltaTime * liftSpeed, offset.z);
			SetYOfffset(offset.y);
		}
	}

	[RPC]
	public void FlyRPC(float timeToFly, float liftSpeed) {
		Fly(timeToFly, liftSpeed);
	}

	public void Land(float duration, float liftSpeed = 1) {
		if (attackable != null && attackable.IsNetworkOwner) {
			networkView.RPC("LandRPC", RPCMode.Others, duration, liftSpeed);
		}
		StartCoroutine(StopFlyRoutine(duration, liftSpeed));
	}

	/// <summary>
	/// Lowers the offset for the duration, then snaps it to 0 whatever height remains.
	/// </summary>
	IEnumerator StopFlyRoutine(float duration, float liftSpeed) {
		float landTime = Time.time + duration;
		while (landTime >= Time.time) {
			yield return null;
			SetYOfffset(offset.y - (Time.deltaTime * liftSpeed));
		}
		SetYOfffset(0);
	}

	/// <summary>
	/// Refreshes the transform and shadow immediately rather than waiting for Update.
	/// </summary>
	void SetYOfffset(float y) {
		offset.y = y;
		UpdatePosition();
		UpdateShadow();
	}

	[RPC]
	public void LandRPC(float duration, float liftSpeed) {
		Land(duration, liftSpeed);
	}

	#endregion

	#region Detach/Attach
	/// <summary>
	/// Disabling the component stops Update. Attach leaves state at Idle, so walking resumes only
	/// after a StartMove.
	/// </summary>
	public void Detach() {
		enabled = false;
		state=State.Idle;
	}

	public void Attach() {
		enabled = true;
	}
	#endregion

	#region Public Improvements

	public Node GetNearestPath(Node targetNode) {
		return graph.GetNearestPath(graphPosition.a, targetNode);
	}

	/// <summary>
	/// Null when GetNearestPath finds no next node from a.
	/// </summary>
	public GraphDirection? GetNearestDirection(Node targetNode) {
		Node nearestPath = GetNearestPath(targetNode);
		if (nearestPath != null) {
			return Graph.GetDirection(graphPosition.a, nearestPath);
		}
		return null;
	}

	/// <summary>
	/// Assigns through the property so edge membership is updated, and resyncs if moving
	/// automatically.
	/// </summary>
	public void SetGraphPosition(GraphPosition graphPosition) {
		this.graphPosition = graphPosition;
		UpdatePosition();
		if (moveAutomatic) {
			StartMove();
		}
	}

	/// <summary>
	/// Replaces the mfloat, which drops any active modifiers.
	/// </summary>
	public void SetSpeed(float newSpeed) {
		Speed = new mfloat(newSpeed, MMode.MultiplyAll);
		if (attackable != null && attackable.IsNetworkOwner) {
			networkView.RPC("SetSpeedRPC", RPCMode.Others, newSpeed);
		}
	}

	[RPC]
	void SetSpeedRPC(float newSpeed) {
		SetSpeed(newSpeed);
	}

	/// <summary>
	/// Stops automatic movement and destroys the minimap icon; state is left unchanged.
	/// </summary>
	public void Die() {
		moveAutomatic = false;
		if (icon != null) {
			NGUITools.DestroyImmediate(icon.gameObject);
			icon = null;
		}
	}

	/// <summary>
	/// Each peer creates its own modifier, so the returned handle is local only.
	/// </summary>
	public mfloat.Modifier AddSpeedModifier(float effectPower, float duration) {
		if (attackable != null && attackable.IsNetworkOwner) {
			networkView.RPC("AddSpeedModifierRPC", RPCMode.Others, effectPower, duration);
		}
		return Speed.AddModifier(effectPower, duration);
	}

	[RPC]
	public void AddSpeedModifierRPC(float effectPower, float duration) {
		AddSpeedModifier(effectPower, duration);
	}

	#endregion

	#region Configure

	/// <summary>
	/// Needs Speed to exist, since ManualStart creates it. Only the base value changes, so existing
	/// modifiers stay.
	/// </summary>
	public void SetConfig(UnitLevelConfig unitConfig) {
		config = unitConfig;
		Speed.SetBaseValue(config.Speed);
	}
	#endregion

	#region IsOnSpawnEdge
	public bool IsOnSpawnEdge() {
		return (graphPosition.a == graph.Spawn || graphPosition.b == graph.Spawn)
				? graphPosition.Edge.Length < SpawnEdgeMaxLength
				: false;
	}

	#endregion

	#region FlyAndDelegate

	/// <summary>
	/// Peers receive a plain FlyRPC, so the action runs only on this peer.
	/// </summary>
	public void FlyAndDelegate(int flyTime, int liftSpeed, Action action) {
		if (attackable != null && attackable.IsNetworkOwner) {
			networkView.RPC("FlyRPC", RPCMode.Others, (float)flyTime, (float)liftSpeed);
		}
		StartCoroutine(StartFlyAndDelegateCoroutine(flyTime, liftSpeed, action));
	}

	/// <summary>
	/// The action runs only after the whole flight finishes.
	/// </summary>
	IEnumerator StartFlyAndDelegateCoroutine(int flyTime, int liftSpeed, Action action) {
		yield return StartCoroutine(StartFlyRoutine(flyTime, liftSpeed));
		action();
	}

	#endregion

	#region Reset Offset

	/// <summary>
	/// Does not call UpdatePosition, so the transform catches up on the next Update.
	/// </summary>
	public void ResetOffset() {
		offset.y = 0;
		if (attackable != null && attackable.IsNetworkOwner) {
			networkView.RPC("ResetOffsetRPC", RPCMode.Others);
		}
	}

	[RPC]
	public void ResetOffsetRPC() {
		ResetOffset();
	}

	#endregion

	/// <summary>
	/// The 0.0001 threshold treats automatic movement at zero speed as not moving.
	/// </summary>
	public bool IsMoving() {
		return (moveAutomatic && GetSpeed() > 0.0001f);
	}
}
