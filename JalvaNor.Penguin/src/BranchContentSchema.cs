/// <summary>
/// Schema of shared content.
/// </summary>
public enum BranchContentSchema
{
    /// <summary>
    /// Members have no explicit values, so their integers start at zero in declaration order, and
    /// reordering them changes any stored or compared numbers.
    /// </summary>
    COMMERCE_AUCTION,
    COMMERCE_BUSINESS,
    COMMERCE_OTHER,
    COMMERCE_PRODUCT,
    COMMERCE_RESTAURANT,
    COMMERCE_SERVICE,
    COMMERCE_TRAVEL_FLIGHT,
    COMMERCE_TRAVEL_HOTEL,
    COMMERCE_TRAVEL_OTHER,
    GAME_STATE,
    MEDIA_IMAGE,
    MEDIA_MIXED,
    MEDIA_MUSIC,
    MEDIA_OTHER,
    MEDIA_VIDEO,
    OTHER,
    TEXT_ARTICLE,
    TEXT_BLOG,
    TEXT_OTHER,
    TEXT_RECIPE,
    TEXT_REVIEW,
    TEXT_SEARCH_RESULTS,
    TEXT_STORY,
    TEXT_TECHNICAL_DOC,
    /// <summary>
    /// NONE is declared last, so it is not zero; default(BranchContentSchema) is COMMERCE_AUCTION.
    /// </summary>
    NONE
}
