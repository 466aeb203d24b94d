/*
 * Lists subscription states, with explicit integer values zero through two.
 */
namespace TrackAndMonitor.Helpers
{
    public enum SubscriptionState
    {
        NOT_SUBSCRIBED = 0,
        SUBSCRIBED = 1,
        InActive = 2
    }
}
