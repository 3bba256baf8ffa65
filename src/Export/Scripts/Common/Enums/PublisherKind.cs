public enum PublisherKind
{
	Default,
	Eva,
    Fog,
    NotDoppler,
	EvaVk,
    Kongregate
}
