namespace Bratalix.Tcf.Models
{
    /// <summary>
    /// Holds the vendor list that consent strings are read against; TcfClient makes it once the
    /// list is built.
    /// </summary>
    public class TcStringParser
    {
        private readonly VendorList _vendorList;

        public TcStringParser(VendorList vendorList)
        {
            _vendorList = vendorList;
        }
    }
}
