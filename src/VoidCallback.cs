/// <summary>
/// A callback with no arguments and no result, used for popup, purchase and ad results.
/// </summary>
public delegate void VoidCallback();
