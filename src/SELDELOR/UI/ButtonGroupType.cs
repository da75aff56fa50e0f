namespace SELDELOR.UI
{
    public enum ButtonGroupType
    {
        /** none*/
        None,
        /** group1 */
        group1,
        /** group2 */
        group2,
        /** group3 */
        group3,
        /** group4 */
        group4,
        /** group5 */
        group5,

        /// <summary>
        /// Total is 6, counting None and group1 to group5.
        /// </summary>
        Total
    }

}
