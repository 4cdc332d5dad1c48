// Stand-in for the Google Play Games sign-in service (not the real service). LeaderBoardManager
// imports GooglePlayGames.BasicApi and uses nothing from it; a namespace reaches another
// assembly only through a type, so this one holds a type and nothing else.
namespace GooglePlayGames.BasicApi
{
    internal static class BasicApiNamespace
    {
    }
}
