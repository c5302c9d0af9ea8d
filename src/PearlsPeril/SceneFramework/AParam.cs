/*
 * Defines the base type for scene parameters, plus one shared EmptyParam instance for scenes that
 * need no parameters.
 */
namespace PearlsPeril.SceneFramework
{
    public abstract class AParam
    {
    }

    public class EmptyParam : AParam
    {
        private static readonly EmptyParam EmptyInstance = new EmptyParam();
        public static EmptyParam Empty => EmptyInstance;
    }
}
