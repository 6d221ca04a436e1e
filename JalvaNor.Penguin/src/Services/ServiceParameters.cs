namespace JalvaNor.Penguin.Services
{
    /// <summary>
    /// Success Handler (Associated to a specific service instance)
    /// </summary>
    /// <param name="result">The <see cref="ServiceResult" />.</param>
    public delegate void OnSuccessHandler(ServiceResult result);

    /// <summary>
    /// Error Handler (Associated to a specific service instance)
    /// </summary>
    /// <param name="e">The <see cref="ServiceException" />.</param>
    public delegate void OnErrorHandler(ServiceException e);
}
