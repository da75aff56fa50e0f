using UnityEngine;

namespace ProjectX.Weapons
{
    /// <summary>
    /// Weapon types for Weapon data
    /// </summary>
    public enum WeaponType
    {
        /// <summary>
        /// Every value after None is implicit, so inserting a weapon mid-list renumbers all the
        /// later ones. Unity stores enum fields as integers, so saved weapon data would then point
        /// at the wrong type.
        /// </summary>
        None,

        BaghNaka,               // Marathi / Hindi
        BaseballBat,            // English
        Bichuwa,                // Nepali
        Blunderbuss,            // English
        BlunderbussPistol,      // English
        BollockDagger,          // English
        BowieKnife,             // American

        /// <summary>
        /// BrassKnuckles and KnuckleDuster are separate values. A lookup for one does not match the
        /// other.
        /// </summary>
        BrassKnuckles,          // American

        ButterflyKnife,
        ButterflySword,

        Candlestick,            // has personas
        Chakram,                // Indian
        Claymore,               // Scottish
        Cleaver,                // English
        CoachGun,               // English
        CoalShovel,             // English
        Corvo,
        Cosh,                   // English
        CricketBat,             // English

        Crowbar,                // USA

        EarDagger,
        Emeici,
        Epee,                   // French

        Facon,                  // Argentina + Peru

        FlareGun,               // USA
        FlintlockPistol,        // English

        GolfClub,               // English

        GravityKnife,           // American

        Gunong,

        Halberd,

        HoneyDipper,

        HowdahPistol,

        HuntingKnife,
        Janbiya,
        Jitte,                  // Japanese
        Kaiken,                 // Japanese
        Kalis,
        Kama,                   // Japanese
        Katana,                 // Japanese
        Katar,                  // Indian
        Khanjali,               // Imereti
        /// <summary>
        /// This identifier contains a non-ASCII letter, which C# allows. Tools that match names as
        /// ASCII will not find it.
        /// </summary>
        Kīla,
        KnuckleKnife,           // American

        Kpinga,
        Kris,                   // Filipino / Indonesian
        Kujang,                 // Indonesian
        Kukri,                  // Nepalese
       
        LancasterPistol,        // Naval

        Mace,                   // Medieval

        Mallet,                 // European

        OysterKnife,

        PalmPistol,             // Indian
        PantographicKnife,
        PaperKnife,
        ParryingDagger,

        PushDagger,             // French / German

        Revolver,               // American
        RondelDagger,           // German
        Scalpel,
        Screwdriver,            // English

        SgianDubh,              // Scottish

        Shuriken,               // Japanese
        Stiletto,               // Italian
        StraightRazor,

        SwissArrow,             // Swiss

        Syringe,

        Tanto,                  // Japanese
        ThrowingKnife,
        ThumbDagger,

        Tomahawk,               // American
        Tonfa,
        Ulu,                    // Alaskan / Canadian

        VolleyGun,              // English

        WalkingStick,           // English
        Yatagan,

        Yoroidoshi,             // Japanese
        CavalrySabre,           // Hungarian
        /// <summary>
        /// This is the last member and no Total follows. Add new weapons after it to keep the
        /// existing numbers.
        /// </summary>
        KnuckleDuster,          // United States
    };
}
