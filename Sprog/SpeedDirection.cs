/*
 * Sign of a test-bench speed: reverse is negative, forward positive.
 */
namespace BrireNex.Sprog
{
    enum SpeedDirection
    {
        Reverse = -1,
        Forward = 1
    }
}
