/// <summary>
/// Publisher identifiers numbered from Default 0 onward in declared order.
/// </summary>
public enum PublisherKind
{
	Default,
	Eva,
    Fog,
    NotDoppler,
	EvaVk,
    Kongregate,
    Local, Mitaro, MitaroVk, FogOfWar, AsyncInProject, Itch
}
