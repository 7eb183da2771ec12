/// <summary>
/// Compile-time bundle identifier, Apple app id and display name.
/// </summary>
public static class Project
{
    public const string bundleId = "com.cyneria.t1";
    public const string appleAppId = "APPLE_APP_ID";
    public const string name = "IronBlaster";
}
