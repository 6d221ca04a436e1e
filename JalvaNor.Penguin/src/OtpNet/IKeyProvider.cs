namespace OtpNet
{
    /// <summary>
    /// Provides the HMAC computation for a key.
    /// </summary>
    public interface IKeyProvider
    {
        /// <summary>
        /// The key stays inside the provider, so callers pass only the hash mode and the data. Sha1
        /// is 0 and is therefore the default mode.
        /// </summary>
        byte[] ComputeHmac(OtpHashMode mode, byte[] data);
    }

    /// <summary>
    /// Hash algorithm used for the one-time password.
    /// </summary>
    public enum OtpHashMode
    {
        Sha1,
        Sha256,
        Sha512
    }
}
