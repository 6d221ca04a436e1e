/// <summary>
/// Direction in which pages are flipped.
/// </summary>
public enum FlipMode
{
    /// <summary>
    /// RightToLeft is 0, so it is the default flip direction.
    /// </summary>
    RightToLeft,
    LeftToRight
}
