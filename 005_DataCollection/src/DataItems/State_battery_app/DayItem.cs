/*
 * One entry of the manual setting's days JSON array, deserialized by SmartChargeWeekData.
 */
namespace DataCollection.DataItems.State_battery_app
{
    internal class DayItem
    {
        public object id { get; set; }
        public object name { get; set; }
        public object @checked { get; set; }
    }
}
