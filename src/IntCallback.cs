/// <summary>
/// Delegate type for any method that takes one int and returns nothing.
/// </summary>
public delegate void IntCallback (int x);
