/*
 * Turns one network message into a shown HUD notice: it sets localized or literal title and body
 * text, optional icons and sounds, then raises the "Shown" animator flag. The owning
 * UIMessagePanel is expected to call Init first so animation events can be passed back up to it.
 * Then it calls SetupMessage for each message and later Hide or HideAnimate. Kill-related messages
 * also build a reward record and, after a configurable delay, broadcast it through the shared
 * EventHandler so a separate favour panel can show it. The only state kept between calls is the
 * pending favour coroutine and the text left in the UI elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using I2.Loc;

using SELDELOR.Utils;

using ProjectX;
using ProjectX.CoreGameLoop;
using ProjectX.Weapons;
using ProjectX.EventSystem;

using Opsive.ThirdPersonController;

namespace SELDELOR.UI
{
    public class UIMessagePanelInfoElement : MonoBehaviour
    {
        /// <summary>
        /// Only gates the Debug.Log calls in SetupMessage; errors are logged whatever its value.
        /// Being static, it switches logging for every instance at once.
        /// </summary>
        public static bool debug = false;

        /// <summary>
        /// Every label in this array gets the same literal title text, so several styled copies of
        /// one title stay in step. A null or empty array is skipped without error.
        /// </summary>
        [SerializeField]
        TextMeshProUGUI[] firstTextElements = null;

        /// <summary>
        /// Literal body labels, written in the same way as the title labels. Cases that set the
        /// body through a localize term do not touch these.
        /// </summary>
        [SerializeField]
        TextMeshProUGUI[] secondTextElements = null;

        /// <summary>
        /// Title components driven by localization terms such as "HUD/GameIntroTitle". They sit
        /// beside the literal labels, and each case writes through one of the two paths.
        /// </summary>
        [SerializeField]
        Localize[] firstTextLocalizeElements = null;

        [SerializeField]
        Localize[] secondTextLocalizeElements = null;

        /// <summary>
        /// Image slots that all show the same message icon. They are hidden together when the
        /// message has no icon.
        /// </summary>
        [SerializeField]
        Image[] messageIconPoints = null;

        /// <summary>
        /// Extra sound posted after any handled message is set up, on top of the per-type sound. A
        /// value of 0 or AK.EVENTS._TEMPLATE counts as "no sound".
        /// </summary>
        [InspectorDropdown(typeof(System.UInt32), typeof(AK.EVENTS))]
        public System.UInt32 showMessageSound;

        /// <summary>
        /// Sound posted by HideAnimate, with the same 0 / _TEMPLATE rule for "no sound". Hide does
        /// not post it.
        /// </summary>
        [InspectorDropdown(typeof(System.UInt32), typeof(AK.EVENTS))]
        public System.UInt32 hideMessageSound;

        /// <summary>
        /// Found in Awake. When it is null, every method that animates logs an error and returns
        /// without doing anything.
        /// </summary>
        Animator animator = null;
        /// <summary>
        /// Optional; only PlayParticles uses it, and it logs an error if it is missing.
        /// </summary>
        ParticleSystem particles = null;

        /// <summary>
        /// Set by Init. OnAnimationEvent does nothing until Init has been called.
        /// </summary>
        UIMessagePanel parentPanel = null;

        /// <summary>
        /// Parameter hashes are computed once for the class and shared by every instance, so the
        /// animator is not looked up by string on each call.
        /// </summary>
        static int shownAnimatorBool = Animator.StringToHash("Shown");
        static int hideAnimatorTrigger = Animator.StringToHash("Hide");

        /// <summary>
        /// Handle to the pending delayed favour broadcast. Only one is kept at a time, and
        /// StopCurrentlyRunningCR cancels it and clears this field.
        /// </summary>
        Coroutine delayedSetupKillFavourPanelCO = null;

        void Awake()
        {
            // GetComponentInChildren also searches this object itself, so the Animator may sit on
            // the root or on any active child.
            animator = GetComponentInChildren<Animator>();

            if (animator == null)
            {
                Debug.LogError("UIMessagePanel::Awake - no Animator component on the message panel!");
            }

            // A missing ParticleSystem is allowed here; the problem only shows up as an error when
            // PlayParticles is called.
            particles = GetComponentInChildren<ParticleSystem>();
        }

        public void Init(UIMessagePanel panel)
        {
            parentPanel = panel;
        }

        /// <summary>
        /// Expected to be called from animation events on this element's clips. It forwards the
        /// event name unchanged to the owning panel and drops it if Init has not run.
        /// </summary>
        public void OnAnimationEvent(string eventName)
        {
            if (parentPanel != null)
            {
                parentPanel.OnAnimationEvent(eventName);
            }
        }



        /// <summary>
        /// Picks texts, sounds and extras from messageData.messageType, then shows icons, starts
        /// the show animation and posts showMessageSound. Text slots a case leaves alone keep
        /// whatever the last message wrote to them. An unhandled type logs an error and returns
        /// before the icon and animation steps, so the element stays as it was.
        /// </summary>
        public void SetupMessage(NetworkMessageData.MessageData messageData)
        {
            if (animator == null)
            {
                Debug.LogError("UIMessagePanel::SetupNextMessage - animator is null; cannot proceed.");
                return;
            }

            switch (messageData.messageType)
            {
                case NetworkMessageType.GameIntro:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a game intro message");
                        }

                        SetFirstTextLocalizeElements("HUD/GameIntroTitle");
                        SetSecondTextLocalizeElements("HUD/GameIntroText");
                        
                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CLUECOLLECT, gameObject);
                    }
                    break;

                case NetworkMessageType.StartGame:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a start game message");
                        }

                        SetFirstTextLocalizeElements("HUD/StartGameTitle");
                        SetSecondTextLocalizeElements("HUD/StartGameText");
                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXGAMEBEGIN, gameObject);
                    }
                    break;

                case NetworkMessageType.EndGame:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up an end game message; displaying your rank");
                        }

                        // Only the title is written, as a literal rank string built from values[0]
                        // cast to int. The body keeps its previous contents, and no per-type sound
                        // is posted.
                        SetFirstTextElements(UIUtils.BuildRankText((int)messageData.values[0], true));
                    }
                    break;

                case NetworkMessageType.HunterFoundClue:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a hunter found clue message; oh no, they're getting closer!");
                        }

                        SetFirstTextLocalizeElements("HUD/HunterClueTitle");
                        SetSecondTextLocalizeElements("HUD/HunterClueText");
                    }
                    break;

                case NetworkMessageType.QuarryFoundClue:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a quarry found clue message; hmmmm, could be harder to sneak up on them.");
                        }

                        SetFirstTextLocalizeElements("HUD/QuarryClueTitle");
                        SetSecondTextLocalizeElements("HUD/QuarryClueText");
                    }
                    break;

                case NetworkMessageType.NewQuarry:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a new quarry message; more people to kill.");
                        }

                        SetFirstTextLocalizeElements("HUD/NewQuarryTitle");
                        SetSecondTextLocalizeElements("HUD/NewQuarryText");

                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CLUECOLLECT, gameObject);
                    }
                    break;

                case NetworkMessageType.NewHunter:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a new hunter message; uh-oh, best be careful.");
                        }

                        SetFirstTextLocalizeElements("HUD/NewHunterTitle");
                        SetSecondTextLocalizeElements("HUD/NewHunterText");
                    }
                    break;

                case NetworkMessageType.NewWhim:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a new whim message; better get to it.");
                        }

                        SetFirstTextLocalizeElements("HUD/NewWhimTitle");
                        SetSecondTextLocalizeElements("HUD/NewWhimText");
                    }
                    break;

                case NetworkMessageType.QuarryKill:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a successful quarry kill message; conglaturation!");
                        }

                        SetFirstTextLocalizeElements("HUD/QuarryKillTitle");
                        SetSecondTextLocalizeElements("HUD/QuarryKillText");
                        
                        // A quarry kill always hands the message values on to the delayed favour
                        // panel, unless the values array is null.
                        SetupKillFavourPanel(messageData);

                        // Sound Effect 
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXQUARRYKILL, gameObject);
                    }
                    break;

                case NetworkMessageType.HunterKill:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a successful hunter kill message; conglaturation!");
                        }

                        SetFirstTextLocalizeElements("HUD/HunterKillTitle");
                        SetSecondTextLocalizeElements("HUD/HunterKillText");

                        // The favour panel appears only when a RewardManager exists and gives a
                        // positive reward for a hunter kill. With a reward of 0 the text and sound
                        // still play but no favour event is raised.
                        if (RewardManager.Instance != null && RewardManager.Instance.GetRewardFor(BonusAction.HunterKill) > 0)
                        {
                            SetupKillFavourPanel(messageData);
                        }

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXHUNTERSTUN, gameObject);
                    }
                    break;

                case NetworkMessageType.InnocentKill:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up an innocent kill message; if not accidental, I have no sympathy.");
                        }

                        SetFirstTextLocalizeElements("HUD/InnocentKillTitle");
                        SetSecondTextLocalizeElements("HUD/InnocentKillText");
                        
                        // An innocent kill also shows the favour panel, which is built from the
                        // same values array as the other kill cases.
                        SetupKillFavourPanel(messageData);

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXKILLINNO, gameObject);
                    }
                    break;

                case NetworkMessageType.AttemptedInnocentKill:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up an attempted innocent kill message.");
                        }

                        // Only the title is set here. The body keeps the previous message's text.
                        SetFirstTextLocalizeElements("HUD/AttemptedInnocentKillTitle");

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXFAILEDATTACK, gameObject);
                    }
                    break;

                case NetworkMessageType.InnocentKillSelfDefence:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a self defence kill message; a natural mistake.");
                        }

                        SetFirstTextLocalizeElements("HUD/InnocentKillSelfDefenceTitle");
                        SetSecondTextLocalizeElements("HUD/InnocentKillSelfDefenceText");

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXRIPOSTEINNO, gameObject);
                    }
                    break;

                case NetworkMessageType.KilledByHunter:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up an killed by hunter message; what a twist!.");
                        }

                        SetFirstTextLocalizeElements("HUD/KilledByHunterTitle");
                        SetSecondTextLocalizeElements("HUD/KilledByHunterText");

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXKILLEDBYHUNTER, gameObject);
                    }
                    break;

                case NetworkMessageType.KilledByQuarry:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up an killed by quarry message; failure!.");
                        }

                        SetFirstTextLocalizeElements("HUD/KilledByQuarryTitle");
                        SetSecondTextLocalizeElements("HUD/KilledByQuarryText");

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXSTUNNEDBYQUARRY, gameObject);
                    }
                    break;


                case NetworkMessageType.KilledInnocently:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up an killed innocently message; Well that was unexpected.");
                        }

                        SetFirstTextLocalizeElements("HUD/KilledInnocentlyTitle");
                        SetSecondTextLocalizeElements("HUD/KilledInnocentlyText");

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXKILLEDBYINNO, gameObject);
                    }
                    break;

                case NetworkMessageType.FoundClue:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a found clue message; well spotted.");
                        }

                        SetFirstTextLocalizeElements("HUD/FoundClueTitle");
                        SetSecondTextLocalizeElements("HUD/FoundClueText");
                    }
                    break;
                    
                case NetworkMessageType.LostQuarryKilled:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a quarry was killed message.");
                        }

                        SetFirstTextLocalizeElements("HUD/LostQuarryKilledTitle");
                        SetSecondTextLocalizeElements("HUD/LostQuarryKilledText");

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXOUTHUNTED, gameObject);
                    }
                    break;


                case NetworkMessageType.LostQuarryLeft:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a quarry left game message.");
                        }

                        SetFirstTextLocalizeElements("HUD/LostQuarryLeftTitle");
                        SetSecondTextLocalizeElements("HUD/LostQuarryLeftText");

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CLUECOLLECT, gameObject);
                    }
                    break;
                    
                case NetworkMessageType.LostHunterLeft:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a hunter left game message.");
                        }

                        SetFirstTextLocalizeElements("HUD/LostHunterLeftTitle");
                        SetSecondTextLocalizeElements("HUD/LostHunterLeftText");

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CLUECOLLECT, gameObject);
                    }
                    break;

                case NetworkMessageType.RoundEnd60:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a round about to expire message.");
                        }

                        SetFirstTextLocalizeElements("HUD/RoundEnd60Title");
                        SetSecondTextLocalizeElements("HUD/RoundEnd60Text");

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CLUECOLLECT, gameObject);
                    }
                    break;

                case NetworkMessageType.RoundEnd10:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a round about to expire message.");
                        }

                        SetFirstTextLocalizeElements("HUD/RoundEnd10Title");
                        SetSecondTextLocalizeElements("HUD/RoundEnd10Text");

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CLUECOLLECT, gameObject);
                    }
                    break;

                case NetworkMessageType.PickedUpWeapon:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a picked up weapon message.");
                        }

                        // values[0] is cast straight to WeaponSet, so it must already hold a boxed
                        // WeaponSet. The sprite looked up for it overwrites messageIcon, which
                        // SetupMessageIcons reads after the switch; this assignment has to stay
                        // before that call.
                        WeaponSet weap = (WeaponSet)messageData.values[0];
                        messageData.messageIcon = ProjectX.Weapons.WeaponManager.Instance.GetWeaponSetSprite(weap);
                        SetFirstTextLocalizeElements("HUD/PickedUpWeapon");
                        // The body is blanked through the literal labels. Body localize components
                        // are not changed by this call.
                        SetSecondTextElements(string.Empty);

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CLUECOLLECT, gameObject);
                    }
                    break;

                case NetworkMessageType.RFKChanged:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up an rfk changed message");
                        }

                        SetFirstTextLocalizeElements("HUD/RFK_HowToOpen");
                        SetSecondTextElements(string.Empty);

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CLUECOLLECT, gameObject);
                    }
                    break;
                    
                case NetworkMessageType.ReceivedWeapon:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a received weapon message");
                        }
                        
                        SetFirstTextLocalizeElements("HUD/ReceivedWeapon");
                        SetSecondTextElements(string.Empty);

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CLUECOLLECT, gameObject);
                    }
                    break;

                case NetworkMessageType.Humiliate:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a humiliation message; displaying KillFavourPanel");
                        }

                        SetFirstTextLocalizeElements("HUD/HumiliateTitle");
                        SetSecondTextLocalizeElements("HUD/HumiliateText");

                        // A humiliation always sends its values on to the favour panel, as the
                        // kill cases do.
                        SetupKillFavourPanel(messageData);

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXHUMILIATE, gameObject);
                    }
                    break;

                case NetworkMessageType.ArrestedDuringAttack:
                case NetworkMessageType.ArrestedDuringHumiliation:
                case NetworkMessageType.ArrestedPreAttack:
                    {
                        if (debug)
                        {
                            Debug.LogFormat("UIMessagePanel::SetupNextMessage - setting up an {0} message; displaying KillFavourPanel", messageData.messageType.ToString());
                        }

                        SetFirstTextLocalizeElements("HUD/ArrestedTitle");
                        SetSecondTextLocalizeElements("HUD/ArrestedText");

                        // The three arrest types share their text and sound. Only the arrest
                        // before an attack skips the favour panel, so an arrest during an attack
                        // or humiliation still produces a reward record.
                        if (messageData.messageType != NetworkMessageType.ArrestedPreAttack)
                        {
                            SetupKillFavourPanel(messageData);
                        }
                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXARRESTED, gameObject);
                    }
                    break;

                case NetworkMessageType.GameOver:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a game over message.");
                        }

                        SetFirstTextLocalizeElements("HUD/GameOverTitle");
                        SetSecondTextElements(string.Empty);

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXGAMEEND, gameObject);
                    }
                    break;

                case NetworkMessageType.BeenCountered:
                case NetworkMessageType.BeenCounteredByQuarry:
                case NetworkMessageType.BeenCounteredByHunter:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a you've been countered message.");
                        }

                        // The body is set first, for every countered variant. The title and sound
                        // depend on the kill type stored in the values, which is read only when
                        // the array is long enough.
                        SetSecondTextLocalizeElements("HUD/CounteredText");

                        // values[4] is read only when the array has at least 11 entries. With 10
                        // entries, for example, the body is set but the title keeps its previous
                        // text and no per-type sound is posted.
                        if (messageData.values.Length >= 11)
                        {
                            // Convert.ToInt32 accepts any boxed numeric value before the cast to
                            // KillType. For example, a boxed value equal to KILL_HUNTER leads to
                            // the "CounteredQuarryTitle" branch and the stunned-by-quarry sound.
                            KillType killType = (KillType)Convert.ToInt32(messageData.values[4]);

                            if (killType == KillType.KILL_QUARRY)
                            {
                                SetFirstTextLocalizeElements("HUD/CounteredHunterTitle");

                                // Sound Effect
                                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXKILLEDBYHUNTER, gameObject);
                            }
                            else if (killType == KillType.KILL_HUNTER)
                            {
                                SetFirstTextLocalizeElements("HUD/CounteredQuarryTitle");

                                // Sound Effect
                                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXSTUNNEDBYQUARRY, gameObject);
                            }
                            else if (killType == KillType.KILL_SELFDEFENSE)
                            {
                                SetFirstTextLocalizeElements("HUD/CounteredInnocentTitle");

                                // Sound Effect
                                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MRXKILLEDBYINNO, gameObject);
                            }
                            else
                            {
                                // Any other kill type gets the generic countered title. It has no
                                // sound, and an error is logged instead.
                                SetFirstTextLocalizeElements("HUD/CounteredTitle");
                                Debug.LogErrorFormat("UIMessagePanel::SetupNextMessage - could not post sound event for KillType {0}.", killType.ToString());
                            }
                        }
                    }
                    break;

                case NetworkMessageType.LostHunter:
                    {
                        if (debug)
                        {
                            Debug.Log("UIMessagePanel::SetupNextMessage - setting up a lost hunter message.");
                        }

                        SetFirstTextLocalizeElements("HUD/LostHunterTitle");
                        SetSecondTextLocalizeElements("HUD/LostHunterText");

                        // Sound Effect
                        AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CLUECOLLECT, gameObject);
                    }
                    break;

                default:
                    {
                        // Returning here rather than breaking skips the icon, animation and
                        // show-sound steps after the switch.
                        Debug.LogErrorFormat("UIMessagePanel::SetupNextMessage - message type '{0}' is not being handled!", messageData.messageType);
                        return;
                    }
            }
            
            // Runs only for handled types, after the switch, so icon changes made in a case
            // (PickedUpWeapon) are picked up.
            SetupMessageIcons(messageData.messageIcon);
            // ShowAnimate only raises the "Shown" flag. The shared show sound is posted just
            // below, after the animation has been asked to start.
            ShowAnimate();

            if (showMessageSound != 0 && showMessageSound != AK.EVENTS._TEMPLATE)
            {
                AkSoundEngine.PostEvent(showMessageSound, gameObject);
            }
        }

        /// <summary>
        /// A null icon disables every slot. A non-null icon enables every slot and assigns the
        /// sprite to it. A null or empty slot array is skipped.
        /// </summary>
        void SetupMessageIcons(Sprite messageIcon)
        {
            if (messageIconPoints == null || messageIconPoints.Length == 0)
            {
                return;
            }

            for (int i = 0; i < messageIconPoints.Length; i++)
            {
                // The enabled state is set before the sprite, so the check below sees the new
                // visibility. Hidden slots keep their old sprite but do not draw it.
                messageIconPoints[i].enabled = (messageIcon != null);

                if (messageIconPoints[i].enabled)
                {
                    messageIconPoints[i].sprite = messageIcon;
                }
            }
        }

        /// <summary>
        /// Immediate hide: it clears "Shown", fires the "Hide" trigger and cancels any pending
        /// favour broadcast. It posts no hide sound; HideAnimate does that.
        /// </summary>
        public void Hide()
        {
            if (animator == null)
            {
                Debug.LogError("UIMessagePanel::HideMessagePanel - animator is null; cannot proceed.");
                return;
            }

            animator.SetBool(shownAnimatorBool, false);
            animator.SetTrigger(hideAnimatorTrigger);

            // Stops a favour panel from popping up after its message is gone, for example when a
            // message is hidden within the delay.
            StopCurrentlyRunningCR();
        }

        /// <summary>
        /// Softer hide that only clears "Shown" and posts hideMessageSound. It leaves the "Hide"
        /// trigger unset and does not cancel a pending favour broadcast.
        /// </summary>
        public void HideAnimate()
        {
            if (animator == null)
            {
                Debug.LogError("UIMessagePanel::HideMessagePanel - animator is null; cannot proceed.");
                return;
            }

            animator.SetBool(shownAnimatorBool, false);

            if (hideMessageSound != 0 && hideMessageSound != AK.EVENTS._TEMPLATE)
            {
                AkSoundEngine.PostEvent(hideMessageSound, gameObject);
            }
        }

        /// <summary>
        /// Only raises the "Shown" flag. Text, icons and sound are handled by SetupMessage, which
        /// calls this after filling them in.
        /// </summary>
        public void ShowAnimate()
        {
            if (animator == null)
            {
                Debug.LogError("UIMessagePanel::HideMessagePanel - animator is null; cannot proceed.");
                return;
            }

            animator.SetBool(shownAnimatorBool, true);
        }

        /// <summary>
        /// Plays the ParticleSystem found in Awake, or logs the GameObject's name when there is
        /// none.
        /// </summary>
        public void PlayParticles()
        {
            if (particles != null)
            {
                particles.Play();
            }
            else
            {
                Debug.LogErrorFormat("UIMessagePanel::PlayParticles - no ParticleSystem component on message panel {0}", gameObject.name);
            }
        }

        /// <summary>
        /// Writes the same literal text to every title label. A null or empty array does nothing.
        /// </summary>
        void SetFirstTextElements(string setText)
        {
            if (firstTextElements != null && firstTextElements.Length > 0)
            {
                for (int i = 0; i < firstTextElements.Length; i++)
                {
                    firstTextElements[i].SetText(setText);
                }
            }
        }

        /// <summary>
        /// Writes literal body text. SetupMessage passes string.Empty here to blank the body for
        /// messages that have only a title.
        /// </summary>
        void SetSecondTextElements(string setText)
        {
            if (secondTextElements != null && secondTextElements.Length > 0)
            {
                for (int i = 0; i < secondTextElements.Length; i++)
                {
                    secondTextElements[i].SetText(setText);
                }
            }
        }

        /// <summary>
        /// Sets the same localization term on every title localize component, and the component
        /// resolves the shown text from that term.
        /// </summary>
        void SetFirstTextLocalizeElements(string setTerm)
        {
            if (firstTextLocalizeElements != null && firstTextLocalizeElements.Length > 0)
            {
                for (int i = 0; i < firstTextLocalizeElements.Length; i++)
                {
                    firstTextLocalizeElements[i].SetTerm(setTerm);
                }
            }
        }

        /// <summary>
        /// Sets the same localization term on every body localize component. A null or empty array
        /// does nothing.
        /// </summary>
        void SetSecondTextLocalizeElements(string setTerm)
        {
            if (secondTextLocalizeElements != null && secondTextLocalizeElements.Length > 0)
            {
                for (int i = 0; i < secondTextLocalizeElements.Length; i++)
                {
                    secondTextLocalizeElements[i].SetTerm(setTerm);
                }
            }
        }

        /// <summary>
        /// Builds the reward record right away from the message type and values, then posts it
        /// later through the delayed coroutine. A null values array skips both steps.
        /// </summary>
        void SetupKillFavourPanel(NetworkMessageData.MessageData messageData)
        {

            if (messageData.values != null)
            {
                PlayerRewardRecordStub scoreRecord = PlayerRewardRecordStub.CreateFromMessageArray(messageData.messageType, messageData.values);

                // Any earlier pending broadcast is cancelled first, so only the latest kill
                // message's record is sent when two arrive within the delay.
                StopCurrentlyRunningCR();
                delayedSetupKillFavourPanelCO = StartCoroutine(DelayedSetupKillFavourPanel(scoreRecord));
            }
        }

        /// <summary>
        /// StartCoroutine runs this up to the yield at once, so the delay is read from
        /// MessageNetworkManager when the favour panel is requested. The record is sent after the
        /// delay ends.
        /// </summary>
        IEnumerator DelayedSetupKillFavourPanel(PlayerRewardRecordStub scoreRecord)
        {
            yield return new WaitForSeconds(MessageNetworkManager.Instance.DelayedSetupKillFavourPanelTime);

            // Broadcasts the record under the DisplayFavourPanel event ID string. Whichever
            // listeners have registered for that ID get the record; this element does not display
            // it itself.
            Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.DisplayFavourPanel), scoreRecord);
        }

        /// <summary>
        /// Used both before starting a new favour broadcast and when hiding. Clearing the field
        /// means later calls do nothing until a new coroutine is started.
        /// </summary>
        void StopCurrentlyRunningCR()
        {
            if (delayedSetupKillFavourPanelCO != null)
            {
                StopCoroutine(delayedSetupKillFavourPanelCO);
                delayedSetupKillFavourPanelCO = null;
            }
        }
    }
}
