/*
 * Speed-step modes; each value is the step count Utils divides by, and Steps128 is 126.
 */
namespace LibDccDomain
{
    public enum SpeedSteps
    {
        Steps14 = 14,
        Steps28 = 28,
        Steps128 = 126
    }
}
