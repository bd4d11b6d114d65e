namespace SolvoMex.Core.Constants;

public static class AppStateDataTags
{
    /// <summary>
    /// Each value equals its name; these are the keys read back from AppState.
    /// </summary>
    public const string NavDrawerIcon = "NavDrawerIcon";
    public const string NavDrawerTitle = "NavDrawerTitle";
    public const string UserAuthorized = "UserAuthorized";
}
