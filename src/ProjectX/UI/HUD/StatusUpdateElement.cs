/*
 * Shows and hides one HUD status line of TextMeshPro text, either by playing Animator states or,
 * with no Animator, by setting the text's alpha. Awake caches the sibling components and hashes
 * the three configured state names. Show and Hide only record a target state hash, which Update
 * plays on a frame when the object is active and enabled. The SetParameters overloads fill the
 * localisation parameters with player names (looked up by ID or passed in), a secondary name and a
 * score. SetLocalisationTerm switches the displayed term.
 */
using TMPro;
using UnityEngine;
using I2.Loc;
using SELDELOR.Utils;

namespace ProjectX.UI.HUD
{
    public class StatusUpdateElement : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by every instance; it switches on the logging in SetParameters
        /// and SetLocalisationTerm.
        /// </summary>
        public static bool debug = false;

        [Header("Animator States")]
            [Tooltip("The animator state to switch into when showing this element. Only used if we have an Animator component.")]
            [SerializeField] string showStateName;
            [Tooltip("The animator state to switch into when fading out this element. Only used if we have an Animator component.")]
            [SerializeField] string fadeOutStateName;
            [Tooltip("The animator state to switch into when this element is hidden. Only used if we have an Animator component.")]
            [SerializeField] string hiddenStateName;

        [Header("Alpha Values for Non-Animated Elements")]
            [Tooltip("The alpha value our text should be set to when showing. Only used if we do not have an Animator.")]
            [SerializeField] float showAlpha = 1f;
            [Tooltip("The alpha value our text should be set to when hidden. Only used if we do not have an Animator.")]
            [SerializeField] float hideAlpha;

        [Header("Localisation Parameters")]
            [Tooltip("The parameter name for the player who is the target of this status update. Must match parameter name defined in Localization Params Manager component on this object.")]
            [SerializeField] string targetPlayerParameter = "TARGET_PLAYER";
            [Tooltip("The parameter name for the player who is the secondary target of this status update. Must match parameter name defined in Localization Params Manager component on this object.")]
            [SerializeField] string secondaryPlayerParameter = "SECONDARY_PLAYER";
            [Tooltip("The parameter name for the score shown in this status update. Must match parameter name defined in Localization Params Manager component on this object.")]
            [SerializeField] string scoreParameter = "SCORE";

        [Header("Highlight Settings")]
            [Tooltip("The font that should be used when this element is not highlighted.")]
            [SerializeField] [TermsPopup] string regularFont;
            [Tooltip("The font that should be used when this element is \"highlighted\".")]
            [SerializeField] [TermsPopup] string highlightedFont;

        Animator animator; 
        TextMeshProUGUI statusText;
        Localize textLocalisation;
        /// <summary>
        /// Filled by the same GetComponent&lt;Localize&gt; call as textLocalisation; only
        /// SetHighlightedState reads it.
        /// </summary>
        Localize stausTextLoc;
        LocalizationParamsManager paramsManager;

        bool isShown;
        public bool IsShown { get { return isShown; } }

        float showStartTime;
        public float CurrentShowDuration
        {
            // Returns -1 while hidden; for example, shown at Time.time 10.0 and read at 12.5, it
            // gives 2.5.
            get { return ( isShown ) ? Time.time - showStartTime : -1; }
        }

        public bool IsFading
        {
            get
            {
                if( animator != null )
                {
                    // Counts as fading as soon as Hide(false) has queued the fade-out, before
                    // Update has played it; otherwise it checks the current state on layer 0.
                    if( targetAnimation == fadeOutStateHash )
                        return true;
                    else
                        return ( animator.GetCurrentAnimatorStateInfo( 0 ).shortNameHash == fadeOutStateHash );
                }

                return false;
            }
        }

        /// <summary>
        /// Zero means no pending state; Update clears it back to zero after playing.
        /// </summary>
        int targetAnimation;
        int showStateHash;
        int hiddenStateHash;
        int fadeOutStateHash;

        bool hasSetParams;
        public bool HasSetParams { get { return hasSetParams; } }

        #region Monobehaviour Functions     

        void Awake()
        {
            statusText = GetComponent<TextMeshProUGUI>();
            // Only logs; Awake still caches the other components.
            if( statusText == null )
                Debug.LogErrorFormat( gameObject, "StatusUpdateElement::Awake - no TextMeshProUGUI element attached to {0}!", name );

            stausTextLoc = GetComponent<Localize>();

            textLocalisation = GetComponent<Localize>();
            paramsManager = GetComponent<LocalizationParamsManager>();

            animator = GetComponent<Animator>();

            // The hashes are short-name hashes, matching the shortNameHash that IsFading compares
            // against.
            showStateHash = Animator.StringToHash( showStateName );
            hiddenStateHash = Animator.StringToHash( hiddenStateName );
            fadeOutStateHash = Animator.StringToHash( fadeOutStateName );
        }

        void Update()
        {
            // targetAnimation only becomes non-zero in Show or Hide when an Animator exists. While
            // the object is inactive the request stays pending and plays on the first enabled
            // frame.
            if( targetAnimation != 0 && isActiveAndEnabled )
            {
                animator.Play( targetAnimation );
                targetAnimation = 0;
            }
        }

        #endregion Monobehaviour Functions

        #region Public Functions

        /// <summary>
        /// An ID of 0 resolves to "???", and the default score -1 is written as the text "-1".
        /// Nothing is written if there is no paramsManager.
        /// </summary>
        public void SetParameters( uint targetPlayerID, uint secondaryPlayerID = 0, int score = -1 )
        {
            if( paramsManager == null )
            { 
                Debug.LogErrorFormat( gameObject, "StatusUpdateElement::SetParameters - Trying to set parameters on {0} but there is no paramsManager!", name );
                return;
            }

            if(debug)
                DebugLog.Log( this, string.Format( "SetParameters - Target ID: {0}, Secondary ID: {1}, Score: {2}", targetPlayerID, secondaryPlayerID, score ) );

            SetParameters( GetPlayerName( targetPlayerID ), GetPlayerName( secondaryPlayerID ), score );
        }

        public void SetParameters( string targetPlayerName, string secondaryPlayerName = "???", int score = -1 )
        {
            if(debug)
                DebugLog.Log( this, string.Format( "SetParameters - Target Name: {0}, Secondary Name: {1}, Score: {2}", targetPlayerName, secondaryPlayerName, score ) );

            paramsManager.SetParameterValue( targetPlayerParameter, targetPlayerName, false );
            paramsManager.SetParameterValue( secondaryPlayerParameter, secondaryPlayerName, false );
            paramsManager.SetParameterValue( scoreParameter, score.ToString(), false );

            // Set only after all three values are written; nothing in this class clears it again.
            hasSetParams = true;
        }

        public void SetParameters( uint targetPlayerID, string secondaryPlayerName = "" )
        {
            if( paramsManager == null )
            { 
                Debug.LogErrorFormat( gameObject, "StatusUpdateElement::SetParameters - Trying to set parameters on {0} but there is no paramsManager!", name );
                return;
            }

            SetParameters( GetPlayerName( targetPlayerID ), secondaryPlayerName );
        }

        /// <summary>
        /// Unlike the score overload, this one writes an empty string for the score parameter.
        /// </summary>
        public void SetParameters( string targetPlayerName, string secondaryPlayerName = "" )
        {
            paramsManager.SetParameterValue( targetPlayerParameter, targetPlayerName, false );
            paramsManager.SetParameterValue( secondaryPlayerParameter, secondaryPlayerName, false );
            paramsManager.SetParameterValue( scoreParameter, string.Empty, false );

            hasSetParams = true;
        }

        string GetPlayerName( uint id )
        {
            // ID 0 means no player. A missing LobbyNetworkManager is logged and falls through to
            // the same "???" placeholder.
            if( id > 0 )
            {
                if( LobbyNetworkManager.Instance != null )
                    return LobbyNetworkManager.Instance.GetPlayerName( id );
                else
                    Debug.LogErrorFormat( "StatusUpdateElement::GetPlayerName - Trying to get name for player {0} but there is no LobbyNetworkManager!", id );
            }
            return "???";
        }

        public void SetLocalisationTerm( string term )        
        {
            if( textLocalisation == null )
            {
                Debug.LogErrorFormat( gameObject, "StatusUpdateElement::SetLocalisationTerm - No Localize component attached to {0}.", name );
                return;
            }

            if( debug )
                Debug.LogFormat( "SetLocalisationTerm - Term: {0}", term );

            textLocalisation.SetTerm( term );
            // Forces the text to be re-localised immediately with the new term.
            textLocalisation.OnLocalize( true );
        }

        public void SetMessage( string message )
        {
            statusText.text = message;
        }

        public void AppendColour( Color color )
        {
            // For opaque red (1,0,0,1) this gives "FF0000FF", so "Hi" becomes
            // "<color=#FF0000FF>Hi</color>". A second call wraps the result again, and the inner
            // tag from the earlier call still sets the text's colour.
            string hexColor = ColorUtility.ToHtmlStringRGBA( color );

            statusText.text = string.Format( "<color=#{0}>{1}</color>", hexColor, statusText.text );
        }

        public void SetHighlightedState( bool isHighlighted )
        {
            if( stausTextLoc != null && regularFont != null && highlightedFont != null )
                stausTextLoc.SecondaryTerm = isHighlighted ? highlightedFont : regularFont;
        }

        public void Show( string message )
        {
            SetMessage( message );
            Show();
        }

        public void Show()
        {
            // The early return keeps showStartTime at the first Show since the last Hide, so
            // CurrentShowDuration keeps growing.
            if( isShown )
                return;

            isShown = true;
            showStartTime = Time.time;

            // With an Animator the state is only queued for Update; without one, the alpha change
            // takes effect at once.
            if( animator )
                targetAnimation = showStateHash;
            else
                statusText.alpha = showAlpha;
        }

        public void Hide( bool instant )
        {
            // Marks the element hidden even if it was not shown. An instant hide jumps to the
            // hidden state, while any other hide queues the fade-out, which IsFading then reports.
            isShown = false;

            if( animator )
            {
                if( instant )
                    targetAnimation = hiddenStateHash;
                else
                    targetAnimation = fadeOutStateHash;


            }
                
            else
                statusText.alpha = hideAlpha;
        }

        #endregion Public Functions;
    }
}
