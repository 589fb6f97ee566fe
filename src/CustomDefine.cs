public static class CustomDefine
{
	// Set only in the TorlaZo publisher's build.
	public static bool torlaZoPackage = false;

	public static bool IsTorlaZoPackage()
	{
		return torlaZoPackage;
	}
}
