namespace evsaNor.Sync.ConstantValues
{
    /// <summary>
    /// Error codes of the Web Api; the server sends them as numbers, so codes that are not named here still arrive.
    /// </summary>
    public enum F4FApplicationError
    {
        SYSTEM_ERROR
    }
}
