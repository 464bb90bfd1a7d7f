public static class Iap
{
	// The subscription server's answer codes.
	public enum ResponseStatusCode
	{
		Valid = 0,
		ErrorMalformed = 1,
		ErrorExpired = 2,
		ErrorTampered = 3
	}
}
