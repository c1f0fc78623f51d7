/// <summary>
/// Looks up server values by id in the "value" resource table, which is loaded on first use and
/// cached. GetString returns null and GetInt returns 0 when no row's id matches the key.
/// </summary>
public class ServerValue
{
	private static ResourceStrings _resources;

	public static string GetString(string key)
	{
		foreach (ResourceHash resourceHash in ServerValue.resources)
		{
			if (resourceHash["id"] == key)
			{
				return resourceHash["value"];
			}
		}
		return null;
	}

	public static int GetInt(string key)
	{
		foreach (ResourceHash resourceHash in ServerValue.resources)
		{
			if (resourceHash["id"] == key)
			{
				return resourceHash.Int("value");
			}
		}
		return 0;
	}

	private static ResourceStrings resources
	{
		get
		{
			if (ServerValue._resources == null)
			{
				ServerValue._resources = StepDirector.LoadResourceStrings("value");
			}
			return ServerValue._resources;
		}
	}
}
