namespace SELDELOR.UI
{
    public enum UILoadingScreenBasicType
    {
        /** none*/
        None,
        /** Generic*/
        Generic,
        /** Loading - used via section ProcedureUI in bge.xml*/
        Loading,
        /** Searching*/
        Searching,
        /** MainMenu*/
        MainMenu,
        /** CreatingGame*/
        CreatingGame,
        /** FailedToCreate*/
        FailedToCreate,
        /** FailedToFind*/
        FailedToFind,

        /// <summary>
        /// Total is 8, counting None through FailedToFind; members number from 0 in order.
        /// </summary>
        Total
    };
}
