// Stand-in for the GTA.Native namespace of ScriptHookVDotNet3 (the game's .NET script host). The
// plug-in imports the namespace but calls nothing in it, so it only has to exist.
namespace GTA.Native
{
    public static class Function
    {
    }
}
