// Stand-in for the SimpleJSON plug-in: the game only imports the namespace (`using SimpleJSON;`), nothing of it is used.
namespace SimpleJSON
{
    public static class SimpleJSONPlaceholder
    {
    }
}
