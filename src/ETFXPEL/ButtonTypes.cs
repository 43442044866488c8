/*
 * Paging button roles, with NotDefined as the zero default, then Previous and Next.
 */
namespace ETFXPEL
{

    public enum ButtonTypes
    {
        NotDefined,
        Previous,
        Next
    }

}
