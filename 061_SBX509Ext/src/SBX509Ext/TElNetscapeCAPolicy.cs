/*
 * Declares TElNetscapeCAPolicy as a TElNetscapeString subclass with a parameterless constructor.
 */
namespace SBX509Ext
{
    public partial class TElNetscapeCAPolicy : TElNetscapeString
    {
        public TElNetscapeCAPolicy()
            : base()
        {
        }
    }
}
