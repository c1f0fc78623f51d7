// Stand-in for MobileBundleVersion, the outside plugin that reads the app's bundle version on the
// phone, written from the calls in src/. It answers a fixed version.
public static class MobileBundleVersion {
	public static string GetAppVersion() {
		return "1.0.0";
	}
}
