/*
 * Declares a class deriving from __Global that adds no members of its own.
 */
namespace SBCMS
{
    public class Unit : __Global
    {
        public Unit()
        {
        }
    }
}
