/*
 * Defines five user modes; Unkown comes first, so it is the default value 0.
 */
using Logging;

namespace DataCollection.DataItems.State_battery_app
{
    enum UserMode
    {
        Unkown,
        AllFullCharge,
        MoreFullCharge,
        LessFullCharge,
        AllClimping,
    }
}
