using System.Collections.Generic;

/// <summary>
/// A hash set of Attackable objects with no members of its own.
/// </summary>
public class Cell : HashSet<Attackable> { }
