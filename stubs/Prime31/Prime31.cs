// Stand-in for the Prime31 store plug-ins: the game only imports the namespace (`using Prime31;`), nothing of it is used.
namespace Prime31
{
    public static class Prime31Placeholder
    {
    }
}
