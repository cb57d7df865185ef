/*
 * Declares an empty static class with no members.
 */
using SBUtils;

namespace SBSSPI
{
    public static class Unit
    {
    }
}
