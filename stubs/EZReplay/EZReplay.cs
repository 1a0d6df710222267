// Stand-in for the EZReplay plug-in: the game only imports the namespace (`using EZReplay;`), nothing of it is used.
namespace EZReplay
{
    public static class EZReplayPlaceholder
    {
    }
}
