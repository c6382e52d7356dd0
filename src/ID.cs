/// <summary>
/// Static identifier strings for the ads, store and social settings.
/// </summary>
public class ID
{
	public static string UNITY_ADS_ID = "YOUR_UNITY_ADS_ID";
	public static string STORE_ID = "li.lannonex.galaxyhero";
	public static string FACEBOOK_ID = "YOUR_FACEBOOK_APP_ID";
}
