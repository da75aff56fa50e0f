/*
 * Tracks registered vignette and weapon-pickup interactables and picks random ones by scanning
 * sector members. The character overload tries random sectors, optionally first filtering to those
 * near the character's floor. It hands each sector to the per-sector overload, which gathers
 * vignettes whose CanInteract() is true and may filter them by distance. Weapon lookups follow the
 * same sector-then-member pattern without floor or range filters. The registry lists only feed the
 * debug outline toggle and the public properties. A debug-build console command flips the outline
 * state shared through vignetteOutlinesDisabled.
 */
using UnityEngine;
using ProjectX.UI;
using SELDELOR.Utils;
using System.Collections.Generic;
using ProjectX.Player;
using Opsive.ThirdPersonController;
using System.Linq;

namespace ProjectX.Interactions
{
    public class InteractionManager : Singleton<InteractionManager>
    {
        /// <summary>
        /// When true, GetRandomVignette logs a warning if no sectors exist.
        /// </summary>
        public static bool debug = false;

        /// <summary>
        /// Registries filled by the Add methods and emptied by Clear. The random lookups scan
        /// sector members instead of these lists.
        /// </summary>
        private List<VignetteInteractable> vignettes = new List<VignetteInteractable>(64);
        private List<WeaponPickupInteractable> weapons = new List<WeaponPickupInteractable>(32);

        /// <summary>
        /// Stays null outside debug builds, which is why UnregisterConCommands checks it before
        /// use.
        /// </summary>
        private CCommand disableVignetteOutlines;

        private bool vignetteOutlinesDisabled = false;
   
        /// <summary>
        /// Returns the live list, so callers that change it change the registry.
        /// </summary>
        public List<VignetteInteractable> VignetteInteractions
        {
            get { return vignettes; }
        }

        public List<WeaponPickupInteractable> WeaponInteractions
        {
            get { return weapons; }
        }

        public bool VignetteOutlinesDisabled
        {
            get { return vignetteOutlinesDisabled; }
        }

        protected void Awake()
        {
            // Keeps the manager and its registries alive across scene loads.
            DontDestroyOnLoad(this);

            InitialiseConCommands();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Empties the registries before the console command is unregistered.
            Clear();

            UnregisterConCommands();
        }

        private void InitialiseConCommands()
        {
            if (Debug.isDebugBuild)
            {
                disableVignetteOutlines = new CCommand("disableVignetteOutlines", "Disables / Enables All Vignette Outlines.", "disableVignetteOutlines", CCommandFlags.None);
                // The handler ignores its arguments, so each run of the command just flips the
                // current state.
                disableVignetteOutlines.CommandExecuted += new CommandExecuted(CCDisableVignetteOutlines);        
            }
        }

        private bool CCDisableVignetteOutlines(string[] args)
        {
            DisableVignetteOutlines(!vignetteOutlinesDisabled);

            return true;
        }

        private void UnregisterConCommands()
        {
            if (disableVignetteOutlines != null)
            {
                disableVignetteOutlines.Unregister();       
            }
        }

        /// <summary>
        /// Disabling hides the indicator on every non-null registered vignette. Enabling only
        /// clears the flag and logs, and shows no indicators here.
        /// </summary>
        private void DisableVignetteOutlines(bool bDisable)
        {
            vignetteOutlinesDisabled = bDisable;

            if (vignetteOutlinesDisabled)
            {
                foreach (VignetteInteractable vignette in vignettes)
                {
                    if (vignette != null)
                        vignette.HideIndicator();
                }
            }

            if (vignetteOutlinesDisabled)
            {
                UConsole.Log("Vignette Outlines Disabled");
            }
            else
            {
                UConsole.Log("Vignette Outlines Enabled");
            }
        }

        public override void Terminate()
        {
            Clear();
        }

        /// <summary>
        /// Also called from Terminate, so registries can be emptied without destroying the manager.
        /// </summary>
        private void Clear()
        {
            vignettes.Clear();
            weapons.Clear();
        }

        public void AddVignetteInteractable(VignetteInteractable interactable)
        {
            // A linear Contains check keeps each instance in the list at most once, at O(n) cost
            // per add.
            if (!vignettes.Contains(interactable))
            {
                vignettes.Add(interactable);
            }
        }

        public void AddWeaponInteractable(WeaponPickupInteractable interactable)
        {
            if (!weapons.Contains(interactable))
            {
                weapons.Add(interactable);
            }
        }


        /// <summary>
        /// Range is optional: zero or less means any distance, and a positive value is clamped to
        /// 3..99. Returns null for a null character or when there are no sectors.
        /// </summary>
        public VignetteInteractable GetRandomVignette(GameObject character, int useChanceOfVignetteOnSameFloor = 0, float range = 0)
        {
            if (character == null)
                return null;

            if (range > 0)
                range = Mathf.Clamp(range, 3.0f, 99.0f);

            SECTR_Sector sectorA = null;
            SECTR_Sector lastChosenSector = null;
            VignetteInteractable vignette = null;
            int totalSectors = SECTR_Sector.All.Count;
            int tries = 0;
            int subtries = 0;
            // The outer loop tests tries++ <= maxSubTries, so it runs up to totalSectors * 2 + 1
            // attempts, for example 9 with 4 sectors.
            int maxSubTries = totalSectors * 2;

            if (totalSectors == 0)
            {
                if (debug)
                    Debug.LogWarning("GetRandomVignette - No Sectors Found!");

                return null;
            }

            bool useSameFloorChance = false;

            if (useChanceOfVignetteOnSameFloor > 0)
                useSameFloorChance = UnityEngine.Random.Range(1, 100) <= Mathf.Clamp(useChanceOfVignetteOnSameFloor, 1, 100);

            PlayerSector playerSector = null;
            if (useSameFloorChance)
                playerSector = Utility.GetComponentForType<PlayerSector>(character);

            while (tries++ <= maxSubTries && vignette == null)
            {
                if (useSameFloorChance)
                {  
                    subtries = totalSectors;
                    // Draws at most totalSectors random sectors. A draw more than 2 units above or
                    // below the player's sector is stored as lastChosenSector, which keeps the
                    // loop going. Running out of draws leaves sectorA null, so the lookup for that
                    // attempt returns null.
                    while (sectorA == lastChosenSector && subtries > 0)
                    {
                        sectorA = SECTR_Sector.All[Random.Range(0, totalSectors)];
                        if (sectorA == null || Mathf.Abs(sectorA.transform.position.y - playerSector.transform.position.y) > 2)
                            lastChosenSector = sectorA;
                        subtries--;
                        if (subtries <= 0)
                            sectorA = null;
                    }
                }
                else
                {
                    // Redraws until the sector differs from the previous attempt. With a single
                    // sector, the loop stops once it is non-null and reuses it.
                    while (sectorA == lastChosenSector && (sectorA == null || totalSectors > 1))
                    {
                        sectorA = SECTR_Sector.All[Random.Range(0, totalSectors)];
                    }
                }

                lastChosenSector = sectorA;

                // if character set, try get a vignette within range
                if (range > 0)
                {
                    // Passing exitIfNotInRange makes a sector with no vignette in range return
                    // null, so the outer loop moves on to another sector.
                    vignette = GetRandomVignette(sectorA, character, range, true);
                }
                else  // else get a random one
                {
                    vignette = GetRandomVignette(sectorA);
                }
            }

            return vignette;
        }

        /// <summary>
        /// Accepts only a sector listed in SECTR_Sector.All. A null or unknown sector yields null.
        /// </summary>
        public VignetteInteractable GetRandomVignette(SECTR_Sector sector, GameObject target = null, float range = 0, bool exitIfNotInRange = false)
        {
            if (sector == null)
                return null;

            SECTR_Sector sectorA = null;

            for (int i = 0; i < SECTR_Sector.All.Count; i++)
            {
                if (SECTR_Sector.All[i] == sector)
                {
                    sectorA = SECTR_Sector.All[i];
                    break;
                }
            }

            if (sectorA == null)
                return null;

            // This local list hides the field of the same name, so only this sector's interactable
            // vignettes are gathered here.
            List<VignetteInteractable> vignettes = new List<VignetteInteractable>();

            for (int sectorMemberIndex = 0; sectorMemberIndex < sectorA.Members.Count; sectorMemberIndex++)
            {
                VignetteInteractable vignette = Utility.GetComponentForType<VignetteInteractable>(sectorA.Members[sectorMemberIndex].gameObject);

                if (vignette == null)
                    continue;

                if (vignette.CanInteract())
                    vignettes.Add(vignette);
            }

            if (vignettes.Count == 0)
                return null;

            // A lone candidate is returned without any range check.
            if (vignettes.Count == 1)
                return vignettes[0];

            if (target != null && range > 1)
            {
                int validVignetteCount = vignettes.Count;
                int tries = 0;
                int maxtries = validVignetteCount * 3;

                Vector3 pos = target.transform.position;
                // Compares squared distances to skip a square root. For range 10, SqrRange is 100,
                // and a vignette offset by (6, 0, 8) has sqrMagnitude 100, so it is accepted.
                float SqrRange = (range * range);

                // Samples with replacement, up to 3n + 1 times. An in-range vignette can therefore
                // be missed among many out-of-range ones.
                while (tries++ <= maxtries)
                {
                    VignetteInteractable chosenVignette = vignettes[Random.Range(0, vignettes.Count)];
                    Vector3 dir = chosenVignette.transform.position - pos;

                    if (dir.sqrMagnitude <= SqrRange)
                    {
                        return chosenVignette;
                    }
                }

                if (exitIfNotInRange)
                    return null;
            }

            // Reached with no target, with a range of 1 or less, or after failed sampling when
            // exitIfNotInRange is false.
            return vignettes[Random.Range(0, vignettes.Count)];
        }

        /// <summary>
        /// Pools interactable vignettes from every sector reached through the given sector's
        /// portals. Returns null if none are found.
        /// </summary>
        public VignetteInteractable GetRandomVignetteFromAdjacentSectors(SECTR_Sector sector)
        {
            if (sector == null)
                return null;
    
            List<VignetteInteractable> vignettes = new List<VignetteInteractable>();

            List<SECTR_Portal> portals = sector.Portals;

            for (int portalIndex = 0; portalIndex < portals.Count; portalIndex++)
            {
                // A sector reached through several portals is scanned once per portal, so its
                // vignettes appear more than once and are more likely to be picked.
                List<SECTR_Sector> sectors = new List<SECTR_Sector>(portals[portalIndex].GetSectors());

                if (sectors == null)
                    continue;

                for (int sectorindex = 0; sectorindex < sectors.Count; sectorindex++)
                {                
                    for (int sectorMemberIndex = 0; sectorMemberIndex < sectors[sectorindex].Members.Count; sectorMemberIndex++)
                    {
                        VignetteInteractable vignette = Utility.GetComponentForType<VignetteInteractable>(sectors[sectorindex].Members[sectorMemberIndex].gameObject);
                        
                        if (vignette == null)
                            continue;

                        if (vignette.CanInteract())
                            vignettes.Add(vignette);
                    }                    
                }            
            }

            if (vignettes.Count == 0)
                return null;

            return vignettes[Random.Range(0, vignettes.Count)];
        }

        /// <summary>
        /// Same sector retry scheme as the non-floor branch of GetRandomVignette, up to
        /// totalSectors * 2 + 1 attempts. Returns null when no sectors exist or every attempt
        /// fails.
        /// </summary>
        public WeaponPickupInteractable GetRandomWeaponPickup()
        {           
            SECTR_Sector sectorA = null;
            SECTR_Sector lastChosenSector = null;
            WeaponPickupInteractable weapon = null;
            int totalSectors = SECTR_Sector.All.Count;
            int tries = 0;
            int maxSubTries = totalSectors * 2;

            if (totalSectors == 0)
                return null;

            while (tries++ <= maxSubTries && weapon == null)
            {
                while (sectorA == lastChosenSector && (sectorA == null || totalSectors > 1))
                {
                    sectorA = SECTR_Sector.All[Random.Range(0, totalSectors)];
                }
                
                lastChosenSector = sectorA;

                weapon = GetRandomWeaponPickup(sectorA);
            }

            return weapon;
        }

        /// <summary>
        /// Unlike the vignette lookup, this does not check CanInteract. Every member carrying a
        /// WeaponPickupInteractable is a candidate.
        /// </summary>
        public WeaponPickupInteractable GetRandomWeaponPickup(SECTR_Sector sector)
        {
            SECTR_Sector sectorA = null;

            for (int i = 0; i < SECTR_Sector.All.Count; i++)
            {
                if (SECTR_Sector.All[i] == sector)
                {
                    sectorA = SECTR_Sector.All[i];
                    break;
                }
            }

            // A null or unlisted sector ends here with null.
            if (sectorA == null)
                return null;

            List<WeaponPickupInteractable> weapons = new List<WeaponPickupInteractable>();

            for (int sectorMemberIndex = 0; sectorMemberIndex < sectorA.Members.Count; sectorMemberIndex++)
            {
                WeaponPickupInteractable weapon = Utility.GetComponentForType<WeaponPickupInteractable>(sectorA.Members[sectorMemberIndex].gameObject);

                if (weapon == null)
                    continue;

                weapons.Add(weapon);
            }

            if (weapons.Count == 0)
                return null;

            WeaponPickupInteractable chosenWeapon = null;

            int validWeaponCount = weapons.Count;
            chosenWeapon = weapons[Random.Range(0, validWeaponCount)];
            
            return chosenWeapon;
        }     
    }
}
