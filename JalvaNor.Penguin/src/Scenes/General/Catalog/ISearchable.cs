namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    /// <summary>
    /// A Catalog can be searched with this interface.
    /// </summary>
    public interface ISearchable
    {
        /// <summary>
        /// Request the attached Catalog to search items.
        /// </summary>
        /// <param name="searchData">Search Data.</param>
        /// <returns>Associated serach id.</returns>
        int Search(Scripts.SearchData searchData);

        /// <summary>
        /// Cancels the search.
        /// </summary>
        void CancelSearch();
    }
}
