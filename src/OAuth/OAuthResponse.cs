namespace OAuth
{
	/// <summary>
	/// Reply of an OAuth request; the store keeps a field of this type but never fills it.
	/// </summary>
	public class OAuthResponse
	{
	}
}
