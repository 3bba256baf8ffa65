using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Node : Script {
	[SerializeField]
	public Node Next;
	[SerializeField]
	public Node Next2;

    public Node Teleport;

	public NodeAccess HumanAccess;
	public NodeAccess ComputerAccess;
	public bool RandomComputerSwitch;
	public NodeKind NodeKind;
	internal Slot slot;
    public float CameraFollowK;
    public Vector3 CameraFollowBias;

	public float CameraSize;
	public Vector3 CameraAngle;

	/// <summary>
	/// Gets or sets a value indicating whether [allow switch].
	/// This variable defines for that computer activity
	/// were thinks nearly this node.
	/// </summary>
	/// <value><c>true</c> if [allow switch]; otherwise, <c>false</c>.</value>
	public bool AllowSwitch = true;
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="Node"/> allow touch spells.
	/// </summary>
	/// <value><c>true</c> if allow touch spells; otherwise, <c>false</c>.</value>
	public bool AllowTouchSpells = true;
	/// <summary>
	/// Gets or sets the speed k. This is additional multiply to movement speed on edges
	/// that attach to this node.
	/// </summary>
	/// <value>The speed k.</value>
	public float SpeedK = 1f;

	internal int Id { get; private set; }

	private void Awake() {
		slot = GetComponent<Slot>();
	}

	#region AddEdge

	private Dictionary<GraphDirection, Dictionary<PlayerClass, Edge>> DefaultLink;
	internal Dictionary<GraphDirection, List<Edge>> Links;
	internal List<Edge> AllLinks;

	#endregion

	#region Init
	public void Clear() {
		// Must run before any link lookup. Only Left and Right keys exist, so any other direction
		// throws.
		AllLinks = new List<Edge>();
		DefaultLink = new Dictionary<GraphDirection, Dictionary<PlayerClass, Edge>> {
			{GraphDirection.Left, new Dictionary<PlayerClass, Edge>()},
			{GraphDirection.Right, new Dictionary<PlayerClass, Edge>()}
		};
		Links = new Dictionary<GraphDirection, List<Edge>> {
			{GraphDirection.Left, new List<Edge>()},
			{GraphDirection.Right, new List<Edge>()}
		};
	}
	#endregion

	#region Minimap

	public Vector3 position {
		get {
			return transform.position;
		}
	}
	#endregion

	#region Edge attach

	static int indexer = 0;

	public void SyncronizeId() {
		// The static counter is shared by all nodes and starts ids at 1. Peers take the sender's
		// id instead of counting themselves.
		Id = ++indexer;
		The.Graph.index.Add(Id, this);
		networkView.RPC("ReceiveId", RPCMode.Others, Id);
	}

	[RPC]
	void ReceiveId(int id) {
		Id = id;
		The.Graph.index.Add(Id, this);
	}

	public void CreateMinimapEdge(Vector3 a, Vector3 b) {
		GameObject lineObject = new GameObject{name = "Edge"};
		lineObject.transform.parent = transform;
	}

	public Edge GetEdge(Node toNode) {
		// Linear search. Returns null when toNode is not adjacent.
		foreach (Edge i in AllLinks) {
			if (i.GetOther(this) == toNode) {
				return i;
			}
		}
		return null;
	}

	public void AddEdge(Edge edge) {
		var node = edge.GetOther(this);
		// Edges are grouped by the direction from this node to the edge's other end.
		var to = Graph.GetDirection(this, node);
		Links[to].Add(edge);
	}
	#endregion

	#region Links
	public Edge GetDefaultLink(GraphDirection direction, PlayerClass player) {
		if (!DefaultLink[direction].ContainsKey(player)) {
			return null;
		}
		return DefaultLink[direction][player];
	}

	public NodeAccess GetAccess(PlayerClass player) {
		switch (player.player) {
			case Player.Human:
			case Player.Network1:
			case Player.HumanAlly:
				return HumanAccess;
			case Player.Computer:
			case Player.Network2: 
			case Player.ComputerAlly:
				return ComputerAccess;
			case Player.Neutral:
			case Player.AgainstAll:
				return NodeAccess.All;
			default:
				// Any Player value not listed above throws instead of falling back to a default
				// access.
				throw new Exception("Unknown access for player " + player.player);
		}
	}

	public Edge GetAnyEdge() {
		if (AllLinks.Count > 0) {
			return AllLinks[0];
		}
		return null;
	}

	public GraphPosition GetAnyGraphPosition() {
		// travel 0 places the position at this node. The edge is null when the node has no links.
		return new GraphPosition(GetAnyEdge(), this, 0);
	}

	public Edge GetAnyEdge(GraphDirection direction) {
		if (Links[direction].Count > 0) {
			return Links[direction][0];
		}
		return null;
	}
	#endregion
}
