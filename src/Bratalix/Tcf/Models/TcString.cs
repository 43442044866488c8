/*
 * Plain holder for three parts of a TC string: core, disclosed vendors and publisher data; it has
 * no logic.
 */
using Bratalix.Tcf.Models.Components.ConsentString;
using Bratalix.Tcf.Models.Components.VendorList;

namespace Bratalix.Tcf.Models
{
    public class TcString
    {
        public CoreString Core { get; set; }

        public VendorCollection DisclosedVendors { get; set; }

        public PublisherTc PublisherTc { get; set; }
    }
}
