/*
 * Maintenance states of a locomotive record; new records start as Undefined.
 */
namespace LibDccDomain
{
    public enum LocoStatus
    {
        Undefined,
        Operational,
        Cleaning,
        Maintenance,
        MissingParts,
        OutOfOrder
    }
}
