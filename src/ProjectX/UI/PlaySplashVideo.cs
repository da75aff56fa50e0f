/*
 * Runs a splash sequence of optional static images and a list of video clips, then starts the UI
 * loading screen, and unloads its own scene once the UI scene group reports it has finished
 * loading. Init starts one PlayVideos coroutine, which drives the whole sequence and runs the
 * image phase before or after the clips depending on showImagesBeforeVideos. Update and the
 * coroutines share the skipMovie flag: Update sets it on a skip input, and the running phase
 * consumes it. UI fades are requested through the event system, and one clip can also post a sound
 * event. When the "connect" command-line parameter is present, the sequence is bypassed and
 * loading starts at once.
 */
using UnityEngine;
using ProjectX.VFX;
using SELDELOR.Audio;
using Opsive.ThirdPersonController;
using System.Collections;
using ProjectX.EventSystem;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using static AK;
using UnityEngine.UI;
using SELDELOR.Utils;
using SELDELOR.UI;
using SELDELOR.UI.SceneManagement;

namespace ProjectX.UI
{
    public class PlaySplashVideo : MonoBehaviour
    {
        /// <summary>
        /// Seconds each static image stays on screen. With three sprites and the default of 2, the
        /// image phase lasts about 6 seconds unless it is skipped.
        /// </summary>
        public float timeBetweenImages = 2f;

        [Tooltip("Should the static images be shown before or after the videos?")]
        public bool showImagesBeforeVideos;

        public Image imageRef;
        public VideoClip[] videoClips;
        [InspectorDropdown(typeof(uint), typeof(EVENTS))]
        public uint cinematicAudio;
        /// <summary>
        /// Position in videoClips whose start also posts cinematicAudio. A value outside the array
        /// means the audio is never posted.
        /// </summary>
        public int cinematicIndex;
        /// <summary>
        /// Checked every frame by Update. When it is false, skip inputs are ignored and every clip
        /// and image runs its full time.
        /// </summary>
        public bool allowSkipMovie = true;

        [Tooltip("The time the player will wait for a video to load before it decides to skip it.")]
        [SerializeField]
        private float videoLoadWaitTime = 2f;
        public Sprite[] staticImages;

        /// <summary>
        /// Each phase clears this flag when it starts, so a press made during an earlier phase does
        /// not cut the next phase short.
        /// </summary>
        private bool skipMovie;
        private VideoPlayer videoPlayer;
        /// <summary>
        /// Handle to the pending delayed fade-up, kept so that a new request can cancel it.
        /// </summary>
        private Coroutine delayedFadeUpCO;
        /// <summary>
        /// Cached and reused for every delayed fade, so no new wait object is allocated per clip.
        /// </summary>
        private WaitForSeconds delayedFadeUpWaitTime = new WaitForSeconds(0.5f);

        void Awake()
        {
            videoPlayer = GetComponent<VideoPlayer>();
            if (videoPlayer == null)
            {
                Debug.LogError("PlaySplashVideo::Awake - No VideoPlayer component found.");
            }

            // The subscription is to a static event and is removed in OnDestroy, so the event does
            // not keep calling into a destroyed component.
            UISceneManager.UISceneGroupFinishedLoading += OnUISceneGroupFinishedLoading;
        }

        private void OnDestroy()
        {
            UISceneManager.UISceneGroupFinishedLoading -= OnUISceneGroupFinishedLoading;
        }
        
        void Start()
        {
            Init();
        }

        private void Update()
        {
            if (allowSkipMovie)
            {
                if(SkipKeyPressed())
                {
                    SkipMovie();
                }
            }
        }

        private bool SkipKeyPressed()
        {
            if (Input.GetKeyDown(KeyCode.Escape) ||
                Input.GetKeyDown(KeyCode.Space) ||
                Input.GetKeyDown(KeyCode.Return) ||
                Input.GetMouseButtonDown(0))
            {
                return true;
            }

            return false;
        }

        private void Init()
        {
            if(Singleton<CommandLine>.Instance.HasParam("connect"))
            {
                LoadUIScenes();
            }
            else
            {
                if (videoPlayer != null)
                {
                    StartCoroutine(PlayVideos());
                }
                else
                {
                    Debug.LogError("Splash Movie Not Set!!");
                }
            }
        }

        private void PlayMovie(VideoClip clip)
        {
            videoPlayer.clip = clip;
            videoPlayer.Play();
        }

        private void PlayAudio(uint audioEvent)
        {
            // Zero and the template event both mean that no audio was chosen, so nothing is
            // posted.
            if (audioEvent != 0 && audioEvent != EVENTS._TEMPLATE)
            {
                AkSoundEngine.PostEvent(audioEvent, gameObject);
            }
        }

        private void PauseMovie()
        {
            videoPlayer.Pause();
        }

        private void StopMovie()
        {
            videoPlayer.Stop();
            FadeUIDown();
        }

        private void SkipMovie()
        {
            skipMovie = true;
        }

        private void FadeUIDown()
        {
            EventHandler.ExecuteEvent<float, FadeID>(Events.GetEventIDString(EventID.FadeUIDown), 1f, FadeID.FadeAll);
        }

        private void FadeUIUp()
        {
            EventHandler.ExecuteEvent<float, FadeID>(Events.GetEventIDString(EventID.FadeUIUp), 1f, FadeID.FadeAll);
        }

        private void DelayedFadeUIUp()
        {
            // Cancelling the earlier coroutine means only one fade-up is pending at a time. Two
            // clip starts in quick succession give a single fade 0.5 seconds after the later one.
            if (delayedFadeUpCO != null)
            {
                StopCoroutine(delayedFadeUpCO);
                delayedFadeUpCO = null;
            }
            delayedFadeUpCO = StartCoroutine(FadeUIUpCo());
        }

        private IEnumerator FadeUIUpCo()
        {
            yield return delayedFadeUpWaitTime;
            FadeUIUp();
        }

        // Plays the videos in the list 
        private IEnumerator PlayVideos()
        {
            // Play the static images before the videos
            if (showImagesBeforeVideos)
            {
                FadeUIUp();

                yield return StartCoroutine(ShowStaticImagesCR());

                FadeUIDown();
                // Waits one second, the same value passed to the fade-down, before hiding the
                // image.
                yield return new WaitForSeconds(1f);
                imageRef.gameObject.SetActive(false);
            } 

            // Starting at -1 lets the first pass, with nothing playing, step to clip 0. With two
            // clips the index goes 0, 1, then 2, which ends the loop.
            int index = -1;
            skipMovie = false;
            while (index < videoClips.Length)
            {
                // Play next movie in the list
                if (!videoPlayer.isPlaying)
                {
                    index++;

                    // This runs on every advance, including the final one, so sound posted for the
                    // cinematic clip stops when that clip ends or is skipped.
                    AkSoundEngine.StopAll(gameObject);

                    if (index < videoClips.Length)
                    {
                        if (videoClips[index] != null)
                        {
                            PlayMovie(videoClips[index]);

                            //Play the audio only on the cinematic clip
                            if (index == cinematicIndex)
                            {
                                PlayAudio(cinematicAudio);
                            }

                            // Wait for the video to start playing
                            float endWaitTime = Time.time + videoLoadWaitTime;
                            // The first clip fades the UI up at once, and later clips fade up
                            // after the 0.5-second delay. The caller yields a frame between polls.
                            while (!WaitForVideoToPlay(endWaitTime, index == 0 ? false : true))
                            {
                                yield return null;
                            }
                        }
                        else
                        {
                            Debug.LogError("PlaySplashVideo::PlayVideos - Cannot play a null video");
                        }
                    }
                }

                // Stopping makes isPlaying false, so on the next frame the loop moves to the
                // following clip. StopMovie also fades the UI down, and the next clip's fade-up
                // reverses that.
                if (skipMovie)
                {
                    skipMovie = false;
                    StopMovie();
                }

                yield return null;
            }

            // Move on to game
            StopMovie();
            FadeUIUp();

            // Play the static images after the video if they aren't playing before them.
            if (!showImagesBeforeVideos)
            {
                yield return StartCoroutine(ShowStaticImagesCR());
            }

            LoadUIScenes();
        }

        // Returns if the video is playing or not and mimics the behavior of a WaitUntil
        private bool WaitForVideoToPlay(float endTime, bool delayFadeUp)
        {
            // Returns false each frame until the clip plays or endTime passes, which lets the
            // caller poll it once per frame.
            while (!videoPlayer.isPlaying && Time.time < endTime)
            {
                return false;
            }

            // If video didn't start playing within the time it won't play at all
            if (!videoPlayer.isPlaying)
            {
                Debug.LogErrorFormat("PlaySplashVideo::PlayVideos - Issue playing video; did not play after {0} seconds. Will be skipping.", videoLoadWaitTime);
            }

            if (delayFadeUp)
            {
                DelayedFadeUIUp();
            }
            else
            {
                FadeUIUp();
            }
            return true;
        }

        // Plays a number of images for the set time
        private IEnumerator ShowStaticImagesCR()
        {
            if (imageRef == null)
            {
                Debug.LogError("imageRef is null!");
                yield break;
            }

            imageRef.gameObject.SetActive(true);
            int index = 0;
            float startShowingTime = 0f;

            skipMovie = false;
            while (index < staticImages.Length)
            {
                startShowingTime = Time.time;
                imageRef.sprite = staticImages[index];

                if (!imageRef.enabled)
                {
                    imageRef.enabled = true;
                }

                // A skip breaks only the current image's wait. The index still advances, so each
                // press skips one image.
                while (Time.time < startShowingTime + timeBetweenImages)
                {
                    yield return null;

                    if (skipMovie)
                    {
                        skipMovie = false;
                        break;
                    }
                }

                index++;
            }
        }

        private void LoadUIScenes()
        {
            UILoadingScreenManager<XUILoadingScreenManager>.Instance.StartUILoadingScreen(UILoadingScreenBasicType.Loading);
        }

        private void OnUISceneGroupFinishedLoading(string sceneABName)
        {
            // Closes the loading screen and then unloads the scene this object lives in, which
            // ends the splash.
            UILoadingScreenManager<XUILoadingScreenManager>.Instance.EndUILoadingScreen(true);

            SceneManager.UnloadSceneAsync(gameObject.scene);
        }
    }
}
