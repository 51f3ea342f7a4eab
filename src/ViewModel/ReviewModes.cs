/*
 * Filter choice between all, reviewed and not reviewed items.
 */
namespace MediaManager.ViewModel
{
    public enum ReviewModes
    {
        All,
        Reviewed,
        NotReviewed,
    }
}
