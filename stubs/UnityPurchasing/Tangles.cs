// Stand-in for the classes Unity IAP's receipt obfuscator generates into a project (GooglePlayTangle, AppleTangle): no key data.
namespace UnityEngine.Purchasing.Security
{
	public static class GooglePlayTangle
	{
		public static byte[] Data() => new byte[0];
	}

	public static class AppleTangle
	{
		public static byte[] Data() => new byte[0];
	}
}
