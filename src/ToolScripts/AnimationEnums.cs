/*
 * Enums for the repeat modes and transform kinds of the ToolScripts animations.
 */
namespace ToolScripts
{
    public enum LoopType
    {
        Once,
        Loop,
        PingPong
    }

    public enum AnimationType
    {
        Move,
        Rotate,
        Scale
    }
}
