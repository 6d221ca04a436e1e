/// <summary>
/// Standard event types.
/// </summary>
public enum BranchEventType
{
    /// <summary>
    /// ADD_TO_CART is ordinal zero and therefore the default value, because the enum has no none
    /// member.
    /// </summary>
    ADD_TO_CART,
    ADD_TO_WISHLIST,
    VIEW_CART,
    INITIATE_PURCHASE,
    ADD_PAYMENT_INFO,
    PURCHASE,
    SUBSCRIBE,
    START_TRIAL,
    CLICK_AD,
    VIEW_AD,
    SEARCH,
    VIEW_ITEM,
    VIEW_ITEMS,
    RATE,
    SHARE,
    COMPLETE_REGISTRATION,
    COMPLETE_TUTORIAL,
    ACHIEVE_LEVEL,
    UNLOCK_ACHIEVEMENT,
    INVITE,
    LOGIN,
    RESERVE
}
