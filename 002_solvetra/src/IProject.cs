/*
 * Interface with a single parameterless Start method that returns nothing.
 */
namespace solvetra
{
    public interface IProject
    {
        void Start();
    }
}
