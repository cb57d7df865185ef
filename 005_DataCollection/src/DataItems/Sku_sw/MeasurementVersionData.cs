/*
 * Exposes a fixed measurement version string through a single shared instance. The getter returns
 * a constant, so the class needs no Initialize override.
 */
namespace DataCollection.DataItems.Sku_sw
{
    public class MeasurementVersionData : DataBase
    {
        public static MeasurementVersionData Instance { get; } = new MeasurementVersionData();

        private MeasurementVersionData()
        {
        }

        public string MeasurementVersion
        {
            get
            {
                return "2.0.1";
            }
        }
    }
}
