/// <summary>
/// Delegate that is invoked with a WWWRequest and returns nothing.
/// </summary>
public delegate void ResponseCallback(WWWRequest request);
