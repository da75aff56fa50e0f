/*
 * Message priorities ordered None, Important, Unimportant, Urgent, so the values don't rank
 * urgency.
 */
namespace SELDELOR.UI
{
    public enum MessagePriority
    {
        None,
        Important,
        Unimportant,
        Urgent,

        Total
    }
}
