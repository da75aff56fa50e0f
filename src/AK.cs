/////////////////////////////////////////////////////////////////////////////////////////////////////
//
// Audiokinetic Wwise generated include file. Do not edit.
//
/////////////////////////////////////////////////////////////////////////////////////////////////////

public class AK
{
    public class EVENTS
    {
        public static uint _TEMPLATE = 1425619278U;
        public static uint NOUSE_PLAY_BLUDGEONDEATHFRONT_00 = 3467127163U;
        public static uint NOUSE_PLAY_BLUDGEONDEATHFRONT_01 = 3467127162U;
        public static uint NOUSE_PLAY_BLUDGEONDEATHFRONT_02 = 3467127161U;
        public static uint NOUSE_PLAY_BLUDGEONKILLFRONT_00 = 3280809271U;
        public static uint NOUSE_PLAY_BLUDGEONKILLFRONT_01 = 3280809270U;
        public static uint NOUSE_PLAY_KNIFEDEATHFRONT_00 = 1563409374U;
        public static uint NOUSE_PLAY_KNIFEKILLFRONT_00 = 126306044U;
        public static uint NOUSE_PLAY_SHOOT1HAIM_00 = 2574612695U;
        public static uint NOUSE_PLAY_SHOOT1HANTICIPATE_00 = 2414653248U;
        public static uint NOUSE_PLAY_SHOOT1HDEATH_00 = 3473511608U;
        public static uint NOUSE_PLAY_SHOOT1HFIRE_00 = 555752000U;
        public static uint NOUSE_PLAY_SHOOT1HIMPACT_00 = 1468758118U;
        public static uint NOUSE_PLAY_STABDEATHFRONT_00 = 1853766833U;
        public static uint NOUSE_PLAY_STABKILLFRONT_00 = 2624170557U;
        public static uint NOUSE_PLAY_THROWAIM_00 = 3352172637U;
        public static uint NOUSE_PLAY_THROWFIRE_00 = 2462163602U;
        public static uint NOUSE2_PLAY_SHOOT1HAIM_00 = 1851179935U;
        public static uint NOUSE2PLAY_SHOOT1HFIRE_00 = 695839743U;
        public static uint NOUSE2PLAY_SHOOT1HKILL_00 = 1865489107U;
        public static uint PLAY_ABILITYACTIVATE = 2195672039U;
        public static uint PLAY_ABILITYERROR = 1003244182U;
        public static uint PLAY_ABILITYREADYLEFT = 3398187934U;
        public static uint PLAY_ABILITYREADYRIGHT = 2156576957U;
        public static uint PLAY_ACTIONFOLEY = 4082349697U;
        public static uint PLAY_AIRPIPE = 1591680850U;
        public static uint PLAY_ALARMED_00 = 1856187853U;
        public static uint PLAY_ALARMED_01 = 1856187852U;
        public static uint PLAY_ALARMED_02 = 1856187855U;
        public static uint PLAY_AMBI = 2616876087U;
        public static uint PLAY_AMBIBATHROOM = 994837857U;
        public static uint PLAY_AMBIDANCEHALL = 764911149U;
        public static uint PLAY_AMBIENGAIR = 3623829395U;
        public static uint PLAY_AMBIENGAIRFX = 857904101U;
        public static uint PLAY_AMBIENGMACH_00 = 3280727873U;
        public static uint PLAY_AMBIENGMACH_01 = 3280727872U;
        public static uint PLAY_AMBIENGMACH_02 = 3280727875U;
        public static uint PLAY_AMBIENGSTAIRWELL = 2002571724U;
        public static uint PLAY_AMBIFREEZER = 3867785792U;
        public static uint PLAY_AMBIHIARBOR = 4203310392U;
        public static uint PLAY_AMBIKITCHEN = 4049612901U;
        public static uint PLAY_AMBILABHUM = 3358108590U;
        public static uint PLAY_AMBILOWARBOR = 2233293451U;
        public static uint PLAY_AMBIMIDARBOR = 1845421223U;
        public static uint PLAY_AMBIUPPERWIND = 4486363U;
        public static uint PLAY_ANNOYED_00 = 902702099U;
        public static uint PLAY_BADINGAMEMESSAGE = 4219603669U;
        public static uint PLAY_BARRELFIRE = 3269821654U;
        public static uint PLAY_BARRELPIANO = 3057463613U;
        public static uint PLAY_BASEAMBI = 3299575944U;
        public static uint PLAY_BATHROOMRUNNINGWATER = 1779368214U;
        public static uint PLAY_BIGPIPE = 4172338508U;
        public static uint PLAY_BLUDGEONDEATHFRONT_00 = 3069219178U;
        public static uint PLAY_BLUDGEONDEATHFRONT_01 = 3069219179U;
        public static uint PLAY_BLUDGEONDEATHFRONT_02 = 3069219176U;
        public static uint PLAY_BLUDGEONKILLFRONT_00 = 2645505368U;
        public static uint PLAY_BLUDGEONKILLFRONT_01 = 2645505369U;
        public static uint PLAY_BODYFALL = 1500695173U;
        public static uint PLAY_BRUTETAUNT = 2568201298U;
        public static uint PLAY_BSENGIDLE = 3211032847U;
        public static uint PLAY_BSENGREV = 1642451824U;
        public static uint PLAY_BSENGRUMBLE = 1847072842U;
        public static uint PLAY_BSGEARS = 3259639061U;
        public static uint PLAY_BSHORN = 213805016U;
        public static uint PLAY_BSHORNRANDOM = 4002092773U;
        public static uint PLAY_BSMOVE = 32048036U;
        public static uint PLAY_BSSTEAMVENT = 4191345100U;
        public static uint PLAY_BSSTEAMVENTRANDOM = 172447145U;
        public static uint PLAY_BSSTRAIN = 1044160952U;
        public static uint PLAY_BSSTRAINBIG = 561686738U;
        public static uint PLAY_CHARCONVO = 412506319U;
        public static uint PLAY_CHARHULLA = 3781292344U;
        public static uint PLAY_CHARVOX = 1124984009U;
        public static uint PLAY_CLOSECONTAINER = 2799993451U;
        public static uint PLAY_CLUECOLLECT = 791835701U;
        public static uint PLAY_CONVOLAUGHNORM = 2999741740U;
        public static uint PLAY_CONVOLAUGHUPROAR = 971859761U;
        public static uint PLAY_CONVOLISTENNEG = 3646183956U;
        public static uint PLAY_CONVOLISTENPOS = 56862568U;
        public static uint PLAY_CONVONEG = 4240540015U;
        public static uint PLAY_CONVONEU = 4240540029U;
        public static uint PLAY_CONVOPOS = 3603284503U;
        public static uint PLAY_DISGUISEACTIVATE = 3850013208U;
        public static uint PLAY_DISGUISEBREAK = 3136218112U;
        public static uint PLAY_DISGUISEEND = 3669436294U;
        public static uint PLAY_DISGUISEWORLD = 2196189129U;
        public static uint PLAY_DODGERTAUNT = 3518970437U;
        public static uint PLAY_DOXYTAUNT = 1583278332U;
        public static uint PLAY_DRAWITEM = 2026297845U;
        public static uint PLAY_ENGAMBI = 1064292967U;
        public static uint PLAY_ENGCAPACITORS = 2536589245U;
        public static uint PLAY_ENGINELOOPS = 3329754985U;
        public static uint PLAY_ENGLARGEPISTON = 578591788U;
        public static uint PLAY_ENGMACHINE_00 = 2565397728U;
        public static uint PLAY_ENGMACHINE_01 = 2565397729U;
        public static uint PLAY_ENGMACHLOOPS = 1911171186U;
        public static uint PLAY_ENGSMALLPISTON = 3046123184U;
        public static uint PLAY_ENTERVIGNETTE = 2571679974U;
        public static uint PLAY_ESCMENUIN = 3740316125U;
        public static uint PLAY_ESCMENUOUT = 3069632132U;
        public static uint PLAY_EXITVIGNETTE = 906995228U;
        public static uint PLAY_FLASHTONE = 51125772U;
        public static uint PLAY_FOOTSTEP = 1602358412U;
        public static uint PLAY_GAMEENDCONFETTI = 2125700867U;
        public static uint PLAY_GAMEENDHORN = 1421936932U;
        public static uint PLAY_GOODINGAMEMESSAGE = 3124763439U;
        public static uint PLAY_GUARDARREST = 3048970898U;
        public static uint PLAY_GUARDAWAKE = 315972350U;
        public static uint PLAY_GUARDCOSHPAT = 3932974281U;
        public static uint PLAY_GUARDCOSHSWING = 89035196U;
        public static uint PLAY_GUARDIDLE = 4244067535U;
        public static uint PLAY_GUARDIDLE_00 = 3453679890U;
        public static uint PLAY_GUARDIDLE_01 = 3453679891U;
        public static uint PLAY_GUARDIDLE_02 = 3453679888U;
        public static uint PLAY_GUARDIDLE_03 = 3453679889U;
        public static uint PLAY_GUARDSLEEP = 3710654662U;
        public static uint PLAY_GUARDSPOTCORPSE = 747172917U;
        public static uint PLAY_GUARDSTEP = 1290837391U;
        public static uint PLAY_GUARDSTOPRIGHTTHERE = 4267922825U;
        public static uint PLAY_GUARDWHISTLE = 1044710925U;
        public static uint PLAY_GUARDWRITE = 1240696902U;
        public static uint PLAY_GUNKILL_00 = 2093853507U;
        public static uint PLAY_HINTBOXIN = 562294937U;
        public static uint PLAY_HINTBOXOUT = 1085217112U;
        public static uint PLAY_HUMILIATEACTIVATE = 2715773983U;
        public static uint PLAY_HUNTERNEARBYIN = 1339974164U;
        public static uint PLAY_HUNTERNEARBYOUT = 3322339251U;
        public static uint PLAY_INGAMEMESSAGEIN = 3717880935U;
        public static uint PLAY_INGAMEMESSAGEOUT = 1510218458U;
        public static uint PLAY_INGAMEMUSIC = 3799629626U;
        public static uint PLAY_INGAMESCOREIN = 2552795388U;
        public static uint PLAY_INGAMESCOREOUT = 1791822523U;
        public static uint PLAY_INTERESTDISTANT = 3344017271U;
        public static uint PLAY_INTERESTNEAR = 363077954U;
        public static uint PLAY_INTROCINE = 1255852687U;
        public static uint PLAY_KNEEFALL = 2240448520U;
        public static uint PLAY_KNIFEDEATHBACK_00 = 2085523883U;
        public static uint PLAY_KNIFEDEATHFRONT_00 = 1190364725U;
        public static uint PLAY_KNIFEKILLBACK_00 = 2844020879U;
        public static uint PLAY_KNIFEKILLFRONT_00 = 1586724321U;
        public static uint PLAY_LEVELUP = 1202337555U;
        public static uint PLAY_LOWSTEAMPIPE = 1678749288U;
        public static uint PLAY_MAINMENUBACK = 383434889U;
        public static uint PLAY_MAINMENUCONFIRM = 299494432U;
        public static uint PLAY_MAINMENUDROPDOWNCLICK = 1926363565U;
        public static uint PLAY_MAINMENUERROR = 2950079442U;
        public static uint PLAY_MAINMENUGENCLICK = 1240959550U;
        public static uint PLAY_MAINMENUMOUSEOFF = 167069656U;
        public static uint PLAY_MAINMENUMOUSEON = 1012459522U;
        public static uint PLAY_MAINMENUPLAYGAME = 2085418624U;
        public static uint PLAY_MAINMENUTRANSIN = 69048759U;
        public static uint PLAY_MAINMENUTRANSOUT = 714960202U;
        public static uint PLAY_MENUMUSIC = 2570041344U;
        public static uint PLAY_METALCREAKSSQUEAKS = 4000715305U;
        public static uint PLAY_MRXARRESTED = 1627742281U;
        public static uint PLAY_MRXFAILEDATTACK = 2594574110U;
        public static uint PLAY_MRXGAMEBEGIN = 304708958U;
        public static uint PLAY_MRXGAMEEND = 1890097010U;
        public static uint PLAY_MRXHUMILIATE = 3373621253U;
        public static uint PLAY_MRXHUNTERKILL = 1155776183U;
        public static uint PLAY_MRXHUNTERSTUN = 2522596455U;
        public static uint PLAY_MRXKILLEDBYHUNTER = 1726763331U;
        public static uint PLAY_MRXKILLEDBYINNO = 3771542813U;
        public static uint PLAY_MRXKILLEDBYQUARRY = 1812455333U;
        public static uint PLAY_MRXKILLINNO = 1038035797U;
        public static uint PLAY_MRXOUTHUNTED = 651311591U;
        public static uint PLAY_MRXQUARRYKILL = 2929631933U;
        public static uint PLAY_MRXRIPOSTEINNO = 135382625U;
        public static uint PLAY_MRXSTUNNEDBYQUARRY = 3526725909U;
        public static uint PLAY_NEUINGAMEMESSAGEIN = 365407095U;
        public static uint PLAY_NEUINGAMEMESSAGEOUT = 3109510666U;
        public static uint PLAY_NEWHUNTER = 3513640730U;
        public static uint PLAY_NOISYSTEAMPIPE = 669166912U;
        public static uint PLAY_OPENCONTAINER = 222436791U;
        public static uint PLAY_PICKUPITEM = 152276835U;
        public static uint PLAY_PLAYERADMIRE = 2051215895U;
        public static uint PLAY_PLAYERARREST = 420209218U;
        public static uint PLAY_PLAYERCARDS = 92820138U;
        public static uint PLAY_PLAYERCLAP = 3721392443U;
        public static uint PLAY_PLAYERDRINK = 2333272321U;
        public static uint PLAY_PLAYEREAT = 179203913U;
        public static uint PLAY_PLAYERGOODBYE = 61895394U;
        public static uint PLAY_PLAYERHAPPY = 1558567845U;
        public static uint PLAY_PLAYERHARMONICA = 3735202985U;
        public static uint PLAY_PLAYERHUMILIATE = 1546506249U;
        public static uint PLAY_PLAYERSIT = 4270574179U;
        public static uint PLAY_PLAYERSTAND = 1346003667U;
        public static uint PLAY_PLAYERSTUNNED = 448736658U;
        public static uint PLAY_PLAYERSURPRISE = 3238881428U;
        public static uint PLAY_PLAYERTAUNT = 2178002071U;
        public static uint PLAY_PLAYERWIN = 377578221U;
        public static uint PLAY_QUARRYEVADE = 1098327837U;
        public static uint PLAY_QUARRYNEARBY = 2492858423U;
        public static uint PLAY_QUARRYTICK = 2444185081U;
        public static uint PLAY_QUARRYWRAP = 793505454U;
        public static uint PLAY_REVEALNEGATIVE = 867033852U;
        public static uint PLAY_REVEALPOSITIVE = 1869158740U;
        public static uint PLAY_REVEALPULSE = 1348450684U;
        public static uint PLAY_RIPOSTEACTIVATE = 93179055U;
        public static uint PLAY_RIPOSTEREADY = 1043479273U;
        public static uint PLAY_SCOREBARGAIN = 1686051886U;
        public static uint PLAY_SCOREBARLEVELUP = 1843755460U;
        public static uint PLAY_SCOREBARSTOP = 2243543547U;
        public static uint PLAY_SCOREBARXPMESSAGE = 2829397400U;
        public static uint PLAY_SCOREBONUSCOUNT = 1120645726U;
        public static uint PLAY_SCOREDENY = 3834062618U;
        public static uint PLAY_SCOREMENUIN = 74697208U;
        public static uint PLAY_SCOREMENUOUT = 4048248863U;
        public static uint PLAY_SCORETOTAL = 2625604194U;
        public static uint PLAY_SHORTSHOOTDEATH_00 = 3589285196U;
        public static uint PLAY_SHORTSHOOTKILL_00 = 1904917312U;
        public static uint PLAY_SMOKEBOMB = 3734671069U;
        public static uint PLAY_SMOKEPLUME = 128514216U;
        public static uint PLAY_SPUTTERYAIRPIPE = 3813759214U;
        public static uint PLAY_STABDEATHFRONT_00 = 1844397020U;
        public static uint PLAY_STABKILLFRONT_00 = 3077590210U;
        public static uint PLAY_STEALTHEMPTY = 3184195754U;
        public static uint PLAY_STEALTHFULL = 1998033540U;
        public static uint PLAY_STEAMPIPE = 824803630U;
        public static uint PLAY_STEAMVENT = 2447320767U;
        public static uint PLAY_STUNIMPACT = 2037168580U;
        public static uint PLAY_STUNSPIN = 3010532930U;
        public static uint PLAY_STUNTRIGGER = 2163999930U;
        public static uint PLAY_TELEPORTACTIVATE = 1541189452U;
        public static uint PLAY_THROWAIM_00 = 1817876644U;
        public static uint PLAY_THROWANTICIPATE_00 = 2209983513U;
        public static uint PLAY_THROWDEATH_00 = 2656828787U;
        public static uint PLAY_THROWDOWN = 4203174410U;
        public static uint PLAY_THROWFIRE_00 = 2851697789U;
        public static uint PLAY_THROWIMPACT_00 = 3740184251U;
        public static uint PLAY_THROWKILL_00 = 4196627981U;
        public static uint PLAY_TIMERTICK = 1105100978U;
        public static uint PLAY_TRACKERTAUNT = 3927259694U;
        public static uint PLAY_UNARMEDDEATH_00 = 1576477945U;
        public static uint PLAY_UNARMEDKILL_00 = 2364243131U;
        public static uint PLAY_WATERPIPE = 3191611103U;
        public static uint PLAY_WINAPPLAUSE = 2999607869U;
        public static uint PLAY_WINCAMSWOOSH = 3017410324U;
        public static uint PLAY_WINCAMSWOOSHSHORT = 2176238274U;
        public static uint PLAY_WINCANNON = 2681437551U;
        public static uint PLAY_WINDLOOP = 250515782U;
        public static uint PLAY_WINNAMEOUT = 261766775U;
        public static uint PLAY_WINNAMESMACK = 1551579112U;
        public static uint PLAY_WINNEROUT = 2980616141U;
        public static uint PLAY_WINNERSMACK = 967356982U;
        public static uint PLAY_WITNESS_00 = 2344157882U;
        public static uint PLAY_WITNESS_01 = 2344157883U;
        public static uint PLAY_WITNESS_02 = 2344157880U;
        public static uint PLAY_WOODSQUEAKCREAKS = 992885100U;
        public static uint SETVOL_ENGINES_MIN6DB = 2297808653U;
        public static uint SETVOL_ENGINESRESET = 3074696931U;
        public static uint STOP_AMBIBATHROOM = 3387751547U;
        public static uint STOP_AMBIDANCEHALL = 2454649611U;
        public static uint STOP_AMBIENGAIR = 1999041721U;
        public static uint STOP_AMBIENGAIRFX = 4044144415U;
        public static uint STOP_AMBIENGMACH_00 = 1228794435U;
        public static uint STOP_AMBIENGMACH_01 = 1228794434U;
        public static uint STOP_AMBIENGMACH_02 = 1228794433U;
        public static uint STOP_AMBIENGSTAIRWELL = 2200577754U;
        public static uint STOP_AMBIFREEZER = 3083261758U;
        public static uint STOP_AMBIHIARBOR = 35370422U;
        public static uint STOP_AMBIKITCHEN = 2615511815U;
        public static uint STOP_AMBILABHUM = 1911451476U;
        public static uint STOP_AMBILOWARBOR = 3256296933U;
        public static uint STOP_AMBIMIDARBOR = 2750354193U;
        public static uint STOP_AMBIONDEATH = 301117964U;
        public static uint STOP_AMBIUPPERWIND = 3789952469U;
        public static uint STOP_ATTACK = 3054480732U;
        public static uint STOP_ENGINELOOPS = 4072919723U;
        public static uint STOP_GUARDIDLE = 2699197961U;
        public static uint STOP_INGAMEMUSIC = 1319671012U;
        public static uint STOP_INTROCINE = 2211698973U;
        public static uint STOP_MENUMUSIC = 2753202630U;
        public static uint STOP_METALCREAKSSQUEAKS = 1267946571U;
        public static uint STOP_MRXDIA = 626854551U;
        public static uint STOP_PLAYERCLAP = 2708009321U;
        public static uint STOP_PLAYERHARMONICA = 1307839231U;
        public static uint STOP_TALKING = 2173668446U;
        public static uint STOP_WINDLOOP = 689692788U;
    }

    public class STATES
    {
        public class BIG_SHIP_LOCATION
        {
            public static uint GROUP = 834172544U;

            public class STATE
            {
                public static uint DANCEHALL = 3619522951U;
                public static uint ENGINEERING = 4187178754U;
                public static uint UPPER_CLASS = 2863967638U;
            }
        }

        public class CHASING
        {
            public static uint GROUP = 1516571116U;

            public class STATE
            {
                public static uint HIGH = 3550808449U;
                public static uint LOW = 545371365U;
                public static uint NOCHASE = 2389427782U;
            }
        }

    }

    public class SWITCHES
    {
        public class ACTIONFOLEY
        {
            public static uint GROUP = 2909313092U;

            public class SWITCH
            {
                public static uint COMPRESS = 3257593945U;
                public static uint EXPAND = 3436031589U;
                public static uint FAST = 2965380179U;
                public static uint HARD = 3599861390U;
                public static uint RUB = 712161700U;
                public static uint SLOW = 787604482U;
                public static uint SOFT = 670602561U;
            }
        }

        public class AREA
        {
            public static uint GROUP = 3686139462U;

            public class SWITCH
            {
                public static uint BATHROOM = 1831461191U;
                public static uint DANCEHALL = 3619522951U;
                public static uint FREEZER = 2943979090U;
                public static uint GENERIC = 4294388576U;
                public static uint KITCHEN = 1586158131U;
            }
        }

        public class CHARACTER
        {
            public static uint GROUP = 436743010U;

            public class SWITCH
            {
                public static uint ADMIRAL = 2000674821U;
                public static uint ASSASSIN = 1486053686U;
                public static uint BRUTE = 591672203U;
                public static uint DODGER = 3862541348U;
                public static uint DOXY = 2095956687U;
                public static uint DUCHESS = 1304583124U;
                public static uint GUARD_MALE = 19468004U;
                public static uint PRINCE = 109037610U;
                public static uint TRACKER = 2391410595U;
            }
        }

        public class CHARCONVO
        {
            public static uint GROUP = 1773396150U;

            public class SWITCH
            {
                public static uint AUDIENCE = 2854002871U;
                public static uint CARDS = 4256484138U;
                public static uint JOKES = 856429647U;
                public static uint LAUGH = 4016454680U;
                public static uint LAUGHPOLITE = 1390846035U;
                public static uint LAUGHUPROAR = 1832490751U;
                public static uint LISTENNEG = 3872495554U;
                public static uint LISTENPOS = 212708934U;
                public static uint NEGATIVE = 4219547688U;
                public static uint NEUTRAL = 670611050U;
                public static uint POSITIVE = 1192865152U;
                public static uint PUNCHLINE = 743268345U;
                public static uint TOAST = 1371084738U;
                public static uint TOASTRESPOND = 1298143109U;
            }
        }

        public class CHARHULLA
        {
            public static uint GROUP = 4006335953U;

            public class SWITCH
            {
                public static uint HAILPOINT = 3745738871U;
                public static uint HEARDMED = 3974174883U;
                public static uint NOTICEBODY = 2898742005U;
                public static uint NOTICELARGE = 1250222982U;
                public static uint NOTICEMED = 4291992373U;
                public static uint NOTICEMURDER = 2542488580U;
                public static uint NOTICERUN = 262068592U;
                public static uint NOTICESMALL = 3821112610U;
                public static uint SHOCKAFTERMATH = 101039659U;
                public static uint SHOCKRUN = 3840342208U;
                public static uint SHOCKSTATIC = 3665480159U;
            }
        }

        public class CHARVOX
        {
            public static uint GROUP = 3316675068U;

            public class SWITCH
            {
                public static uint ADMIRENEG = 871358539U;
                public static uint ADMIREPOS = 1572472867U;
                public static uint ARREST = 1192072130U;
                public static uint ATTACK = 180661997U;
                public static uint BARGED = 4131699780U;
                public static uint CHARGE = 4285247397U;
                public static uint DEATH = 779278001U;
                public static uint DRINK = 2201969025U;
                public static uint EAT = 781390793U;
                public static uint FOILED = 561462160U;
                public static uint GOODBYE = 4032487266U;
                public static uint HAPPY = 1427264549U;
                public static uint HELLO = 3069866343U;
                public static uint HUMILIATE = 2127122569U;
                public static uint LOSER = 405315856U;
                public static uint MAINMENU = 3604647259U;
                public static uint RIPOSTE = 3009193833U;
                public static uint SHOCK = 2836875581U;
                public static uint SHOOT = 3038207054U;
                public static uint SIT = 577793763U;
                public static uint STAND = 1214700371U;
                public static uint STUNNED = 124361234U;
                public static uint UNHAPPY = 3424595418U;
                public static uint WINNER = 3035999688U;
            }
        }

        public class ENGINELOOPS
        {
            public static uint GROUP = 460281916U;

            public class SWITCH
            {
                public static uint LOW = 545371365U;
                public static uint NOISY = 33408565U;
                public static uint PULSING = 3563901105U;
            }
        }

        public class GUARDSIMGLISH
        {
            public static uint GROUP = 1901816624U;

            public class SWITCH
            {
                public static uint ARREST = 1192072130U;
                public static uint ASLEEP = 3778954319U;
                public static uint CHASE = 417490929U;
                public static uint GIVEUP = 2713500401U;
                public static uint IDLE = 1874288895U;
                public static uint INVESTCORPSE = 2743250670U;
                public static uint INVESTIGATE = 2041902182U;
                public static uint WAKEUP = 2251634718U;
                public static uint WRITEUP = 170729381U;
            }
        }

        public class STEPSPEED
        {
            public static uint GROUP = 2818820904U;

            public class SWITCH
            {
                public static uint FASTWALK = 685156988U;
                public static uint RUN = 712161704U;
                public static uint SLIDESTOP = 1780160584U;
                public static uint TURNING = 503499828U;
                public static uint WALK = 2108779966U;
            }
        }

        public class STEPSURFACE
        {
            public static uint GROUP = 212966332U;

            public class SWITCH
            {
                public static uint CARPET = 2412606308U;
                public static uint GENERIC = 4294388576U;
                public static uint LINO = 136358821U;
                public static uint METAL = 2473969246U;
                public static uint WOOD = 2058049674U;
                public static uint WOODCARPET = 2445253403U;
            }
        }

        public class TAUNTLINE
        {
            public static uint GROUP = 2587712429U;

            public class SWITCH
            {
                public static uint LINE_01 = 2281075123U;
                public static uint LINE_02 = 2281075120U;
                public static uint LINE_03 = 2281075121U;
                public static uint LINE_04 = 2281075126U;
                public static uint LINE_05 = 2281075127U;
                public static uint LINE_06 = 2281075124U;
                public static uint LINE_07 = 2281075125U;
                public static uint LINE_08 = 2281075130U;
            }
        }

        public class WEAPONSIZE
        {
            public static uint GROUP = 2654430898U;

            public class SWITCH
            {
                public static uint LARGE = 4284352190U;
                public static uint MEDIUM = 2849147824U;
                public static uint SMALL = 1846755610U;
            }
        }

        public class WEAPONTYPE
        {
            public static uint GROUP = 767731869U;

            public class SWITCH
            {
                public static uint BLUDGEON = 2133489691U;
                public static uint GUN = 915214409U;
                public static uint SLASHING = 4174083976U;
                public static uint SPECIAL = 3064974266U;
                public static uint STABBING = 2793202263U;
                public static uint THROW = 745179803U;
            }
        }

    }

    public class GAME_PARAMETERS
    {
        public static uint CHARACTEREMOTION = 120419761U;
        public static uint DISTANCEFROMPLAYER = 3616376239U;
        public static uint FLASHLOWPASS = 1887105734U;
        public static uint GAMEENTRYVOLUME = 2736695151U;
        public static uint MAINVOLUME = 1843561328U;
        public static uint MUSICVOLUME = 2346531308U;
        public static uint QUARRYDISTANCE = 2615129260U;
        public static uint SFXVOLUME = 988953028U;
        public static uint SS_AIR_FEAR = 1351367891U;
        public static uint SS_AIR_FREEFALL = 3002758120U;
        public static uint SS_AIR_FURY = 1029930033U;
        public static uint SS_AIR_MONTH = 2648548617U;
        public static uint SS_AIR_PRESENCE = 3847924954U;
        public static uint SS_AIR_RPM = 822163944U;
        public static uint SS_AIR_SIZE = 3074696722U;
        public static uint SS_AIR_STORM = 3715662592U;
        public static uint SS_AIR_TIMEOFDAY = 3203397129U;
        public static uint SS_AIR_TURBULENCE = 4160247818U;
        public static uint VOICEVOLUME = 414646191U;
    }

    public class BANKS
    {
        public static uint INIT = 1355168291U;
        public static uint SB_AMBIENVCOMMON = 49053182U;
        public static uint SB_CHARACTER = 660045834U;
        public static uint SB_DANCEHALL = 2816942431U;
        public static uint SB_DIALOGUE = 362644695U;
        public static uint SB_ENGINEERING = 4286803466U;
        public static uint SB_INTRO = 2058884401U;
        public static uint SB_MUSIC = 779753582U;
        public static uint SB_UI_INGAME = 2518993105U;
        public static uint SB_UI_MAINMENU = 1646872224U;
        public static uint SB_UPPERCLASS = 1977467817U;
    }

    public class BUSSES
    {
        public static uint ABILITIES = 1901312945U;
        public static uint ACTIONS = 3332220694U;
        public static uint AMBI = 3537656764U;
        public static uint AMBI_COLOUR = 1976819024U;
        public static uint APPLAUSE = 298385152U;
        public static uint ARCHETYPE = 1688925774U;
        public static uint BASE = 1291433366U;
        public static uint BIG_SHIP = 3232036597U;
        public static uint CHARACTER = 436743010U;
        public static uint CHARMOVE = 744579466U;
        public static uint CHARVOX = 3316675068U;
        public static uint DIALOGUE = 3930136735U;
        public static uint ENVIRO = 1995189622U;
        public static uint GUARDS = 683359327U;
        public static uint IN_GAME_MUSIC = 3537343163U;
        public static uint INGAME = 984691642U;
        public static uint KILL_MESSAGING = 4124191445U;
        public static uint MAINMENU = 3604647259U;
        public static uint MASTER_AUDIO_BUS = 3803692087U;
        public static uint MASTER_SECONDARY_BUS = 805203703U;
        public static uint MENU_MUSIC = 2574280801U;
        public static uint MR_X_GLOBAL = 1038796769U;
        public static uint MR_X_LOCAL = 3040190461U;
        public static uint MUSIC = 3991942870U;
        public static uint MUSICPLAYERS = 2170741640U;
        public static uint REVERBS = 3545700988U;
        public static uint UI = 1551306167U;
        public static uint WINNER_SCREEN = 979398932U;
    }

    public class AUX_BUSSES
    {
        public static uint CHARVERB = 582242114U;
        public static uint ENVIRO_VERB = 3202775362U;
    }

}
