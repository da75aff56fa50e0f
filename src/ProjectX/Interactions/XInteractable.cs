/*
 * Base for interactable objects. Awake looks up data for its InteractionType from GameDataManager,
 * and the getters return key, action, animation, range and attachment type from it, with fallbacks
 * when the lookup fails. EnableInteraction raises the InteractionChange event only for the local
 * player. Highlighting uses child renderers whose shared shader name contains "Rimlight" and sets
 * _RimlightColour on their per-renderer material copies. Those copies are cached and destroyed in
 * OnDestroy.
 */
using SELDELOR;
using SELDELOR.Utils;
using ProjectX.Data;
using ProjectX.Characters;
using ProjectX.Player;
using ProjectX.EventSystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;

namespace ProjectX.Interactions
{
    /// <summary>
    /// Simple script to control management of interactable Objects.
    /// </summary>
    public class XInteractable : NetworkBehaviour
    {
        [SerializeField]
        [Tooltip("Colour when Interactable is not highlighted.")]
        protected Color defaultCol =  new Color(0.0f, 0.0f, 0.0f);

        [SerializeField]
        [Tooltip("Colour when Interactable is highlighted.")]
        protected Color highlightedCol = new Color(1.0f, 0.6f, 0.0f);

        [SerializeField]
        [Tooltip("The Type of the Interactable. Used to find the correct data for this interaction from the InteractionManager.")]
        private InteractionType interactableType;

        [SerializeField]
        [Tooltip("The layer of objects that can perform the interaction.")]
        private LayerMask interactorLayer;

        /// <summary>
        /// Set in Awake, so subclasses overriding Awake must call base.Awake before highlighting.
        /// </summary>
        protected int _RimlightColour;
        protected InteractionTypeData interactableData;
        /// <summary>
        /// Filled by SetHighlightRenderers in Awake; it can be rebuilt by calling that again.
        /// </summary>
        private List<Renderer> highlightRenderers = new List<Renderer>();

        /// <summary>
        /// Accessing Renderer.materials makes per-renderer material copies in Unity. They are kept
        /// here so DestroyCachedMaterials can destroy them.
        /// </summary>
        private List<Material> cachedMats = new List<Material>();

        public static bool debug = false;

        public InteractionType InteractableType
        {
            get
            {
                return interactableType;
            }
        }

        protected virtual void Awake()
        {
            _RimlightColour = Shader.PropertyToID("_RimlightColour");
            InitInteractionData();
            SetHighlightRenderers();
        }

        protected virtual void OnDestroy()
        {
            DestroyCachedMaterials();
        }

        /// <summary>
        /// After clearing, the next highlight call caches the materials again.
        /// </summary>
        public void DestroyCachedMaterials()
        {
            for ( int count = 0; count < cachedMats.Count; count++ )
            {
                if ( cachedMats[count] != null )
                {
                    Destroy(cachedMats[count]);
                }
            }

            cachedMats.Clear();
        }

        /// <summary>
        /// Initialize Interaction Data that gets used lower down
        /// </summary>
        private void InitInteractionData()
        {
            // On a failed lookup every getter below falls back to a default.
            interactableData = GameDataManager.Instance.FindInteractionData( this.interactableType );
            if (interactableData == null) {
                DebugLog.LogError(this, "No interactions data" );
            }
        }

        protected virtual string GetKey()
        {
            // "?" marks a missing key in the HUD prompt.
            return ( interactableData != null ) ? interactableData.InteractKey : "?";
        }

        protected virtual string GetAction( uint playerID )
        {
            if (interactableData != null)
            {
                return interactableData.InteractAction;
            }

            return string.Empty;
        }

        public virtual string GetInteractAnim(uint playerID)
        {
            string anim = string.Empty;

            if ( interactableData != null )
            {
                // An empty InteractAnims array gives no anim.
                int numAnims = interactableData.InteractAnims.Length;

                if ( numAnims == 1 )
                {
                    anim = interactableData.InteractAnims[0];
                }
                else if ( numAnims > 1 )
                {
                    // Random.Range with ints excludes the upper bound, so 3 anims gives index 0, 1
                    // or 2.
                    anim = interactableData.InteractAnims[Random.Range(0, numAnims)];
                }
            }

            return anim;
        }

        public virtual float GetInteractionRange(GameObject interactor)
        {
            if( interactableData != null )
            {
                return interactableData.InteractRange;
            }

            // Fallback range when no data was found.
            return 2.0f;
        }

        public virtual CharacterAttachmentType GetAttachmentType()
        {
            return ( interactableData != null ) ? interactableData.AttachmentType : CharacterAttachmentType.None;
        }
        /// <summary>
        /// Enable/Disable the Interactions for this object.
        /// </summary>
        public virtual void EnableInteraction( bool bEnable, uint playerID, string actionOverride = null, bool enableHUDUpdate = true )
        {
            // Need to only enable a local UI for the local player.
            if (playerID != PlayerManager.Instance.LocalPlayerID){
                // A non-local player never changes the HUD, even if the caller asked for it.
                enableHUDUpdate = false;
            }

            if ( debug ) {
                DebugLog.Log( this, string.Format("Enable Interaction: {0}, Player: {1}", bEnable, playerID) );
            }

            if ( bEnable ) {
                
                if ( enableHUDUpdate ) {
                    // A non-null actionOverride, including an empty string, replaces GetAction.
                    EventHandler.ExecuteEvent( Events.GetEventIDString( EventID.InteractionChange), GetKey(), (actionOverride != null) ? actionOverride : this.GetAction(playerID) );
                }
            }
            else {
                if ( enableHUDUpdate ) {
                    // A null key and action clear the prompt; the casts type both event arguments
                    // as string.
                    EventHandler.ExecuteEvent( Events.GetEventIDString( EventID.InteractionChange), (string)null, (string)null );
                }
            }
        }

        public void SetHighlightRenderers()
        {
            if ( debug )
            {
                DebugLog.NetLog(this, "SetHighlightRenderers");
            }

            // Clearing first stops repeated calls from adding duplicates. The scan includes
            // inactive children.
            highlightRenderers.Clear();

            Renderer[] rends = GetComponentsInChildren<Renderer>(true);
            for ( int count = 0; count < rends.Length; count++ )
            {
                Renderer rend = rends[count];
                // Renderers without a shared material, or with a shader not named with "Rimlight",
                // are never highlighted.
                if ( rend.sharedMaterial != null && rend.sharedMaterial.shader != null && rend.sharedMaterial.shader.name.Contains("Rimlight") )
                {
                    if ( debug )
                    {
                        DebugLog.NetLog(this, string.Format("SetHighlightRenderers - Rend_GO: {0}, Rend_Mat: {1}, Rend_Shader: {2}", rend.gameObject.name, rend.sharedMaterial.name, rend.sharedMaterial.shader.name));
                    }

                    highlightRenderers.Add(rend);
                }
            }
        }

        /// <summary>
        /// The base version ignores playerID and always uses highlightedCol.
        /// </summary>
        public virtual void EnableHighlightEffect(bool bEnable, uint playerID)
        {
            EnableHighlightEffectWithColour(bEnable, highlightedCol);
        }

        public void EnableHighlightEffectWithColour(bool bEnable, Color highlightCol)
        {
            if ( highlightRenderers != null && highlightRenderers.Count > 0 )
            {
                for ( int count = 0; count < highlightRenderers.Count; count++ )
                {
                    Renderer renderer = highlightRenderers[count];

                    if ( renderer != null )
                    {
                        for ( int materialCount = 0; materialCount < renderer.materials.Length; materialCount++ )
                        {
                            if ( renderer.materials[materialCount] != null )
                            {
                                // Contains keeps each copy cached once across repeated highlight
                                // calls.
                                if ( !cachedMats.Contains(renderer.materials[materialCount]) )
                                {
                                    cachedMats.Add(renderer.materials[materialCount]);
                                }

                                // Materials without the property are cached but left unchanged.
                                if ( renderer.materials[materialCount].HasProperty(_RimlightColour) )
                                {
                                    // Disabling writes defaultCol rather than removing the rim
                                    // colour.
                                    if ( bEnable )
                                    {
                                        renderer.materials[materialCount].SetColor(_RimlightColour, highlightCol);
                                    }
                                    else
                                    {
                                        renderer.materials[materialCount].SetColor(_RimlightColour, defaultCol);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
