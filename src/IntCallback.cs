/// <summary>
/// Delegate type for a void callback that receives one integer argument.
/// </summary>
public delegate void IntCallback(int p0);
