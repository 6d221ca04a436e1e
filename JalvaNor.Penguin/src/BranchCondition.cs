/// <summary>
/// Condition of a product.
/// </summary>
public enum BranchCondition
{
    /// <summary>
    /// NONE is last rather than 0, so default(BranchCondition) is OTHER, not NONE.
    /// </summary>
    OTHER,
    NEW,
    GOOD,
    FAIR,
    POOR,
    USED,
    REFURBISHED,
    EXCELLENT,
    NONE
}
