/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace SpriteEngine
{
    public class MyClass
    {
        public MyClass()
        {
        }
    }
}
