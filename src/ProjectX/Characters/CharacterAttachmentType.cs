namespace ProjectX.Characters
{
    /// <summary>
    /// Enumeration of character attachments. Which pieces of optional clothing or held items can be attached to a character.
    /// </summary>
    public enum CharacterAttachmentType
    {
        None,               // no attachment
        BeerMug,            // var1 gentleman
        GuardClub,          // var1 guard
        Notepad,            // var1 doxy
        Pencil,             // var1 doxy
        PlayingCards,       // var1 admiral, var2 admiral
        PorkPie,            // var1 gentleman
        Harmonica,          // var1 doxy
        Mask_MrX,
        /// <summary>
        /// Total is 9 including None. Unity stores enum fields as integers, so add new attachments
        /// just before Total.
        /// </summary>
        Total
    };
}
