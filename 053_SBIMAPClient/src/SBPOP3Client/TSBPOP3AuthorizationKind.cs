namespace SBPOP3Client
{
    /// <summary>
    /// The login methods of the POP3 client, as bits of its Authorizations set.
    /// </summary>
    public enum TSBPOP3AuthorizationKind : short
    {
		Authorization_USER = 1,
		Authorization_APOP = 2,
		Authorization_SASL = 4
    }
}
