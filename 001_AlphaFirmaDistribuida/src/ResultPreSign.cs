/*
 * An immutable pair holding the serialized async state and its control hash, as produced by the
 * initiate step.
 */
namespace Alpha.FirmaDistribuida
{
    public class ResultPreSign
    {
        private string _xml, _hashControl;

        public string Xml { get { return _xml; } }

        public string HashControl { get { return _hashControl; } }

        public ResultPreSign(string xml, string hashControl)
        {
            _xml = xml;
            _hashControl = hashControl;
        }
    }
}
