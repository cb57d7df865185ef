/*
 * Exposes a fixed measurement reason through a single shared instance. The getter returns a
 * constant, so the class adds no Initialize work of its own.
 */
namespace DataCollection.DataItems.Sku_sw
{
    public class MeasurementReasonData : DataBase
    {
        public static MeasurementReasonData Instance { get; } = new MeasurementReasonData();

        private MeasurementReasonData()
        {
        }

        public string MeasurementReason
        {
            get
            {
                return "product_ver2.0";
            }
        }
    }

}
