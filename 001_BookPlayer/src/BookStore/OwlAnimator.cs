/*
 * Drives an owl's legacy Animation component. Update waits delta seconds, then picks a random idle
 * clip, never starting one while a clip plays and rerolling an immediate repeat. A click queues a
 * jump, and ShowAnimations plays a fixed sequence while idle picks are suspended. Coroutines
 * record the current clip in playingAnimation, and OnDisable stops them all.
 */
using System.Collections;
using UnityEngine;

namespace BookStore
{
    public class OwlAnimator : MonoBehaviour
    {
        public Animation animation;
        public bool isFirstRateAnimation { get; set; }
        public bool isSecondRateAnimation { get; set; }

        public string[] animations = new string[] { "Blinking", "Head", "MoveEye", "Legs", "Wings"};
        public string[] animationsClick = new string[] { "Jump", "Jump2" };        

        /// <summary>
        /// delta is normally 3 s; after a click or a finished sequence it drops to 0.1 s so the
        /// next clip follows almost at once.
        /// </summary>
        float timer = 0;
        float delta = 3f;

        string lastAnim;
        string nextAnimation = string.Empty;
        string playingAnimation = string.Empty;

        Animation animationClick;

        bool _isRateJump;

        void OnEnable()
        {
            StartCoroutine(RunAnimation("Rezet"));
        }

        void OnDisable()
        {
            StopAllCoroutines();           
        }

        public IEnumerator RunAnimation(string name)
        {
            yield return StartCoroutine(Animate(name));

            // Jumps and Head are followed by Blinking.
            if (name == "Jump" || name == "Jump2" || name == "Head")
            {
                yield return StartCoroutine(Animate("Blinking"));
            }
        }

        IEnumerator Animate(string name)
        {
            playingAnimation = name;

            animation.Play(name);

            // isPlaying is polled every 0.25 s, so playingAnimation can be cleared up to that long
            // after the clip ends.
            while (animation.isPlaying)
            {
                yield return new WaitForSeconds(0.25f);            
            }

            playingAnimation = string.Empty;
        }

        void Update()
        {
            if (_isRateJump)
                return;
            
            timer += Time.deltaTime;

            // A busy animation returns without resetting the timer, so the check repeats on the
            // next frame.
            if (timer > delta)
            {
                if (animation != null)
                    if (animation.isPlaying)
                        return;

                string rndAnim;
                if (nextAnimation != string.Empty)
                {
                    rndAnim = nextAnimation;
                    nextAnimation = string.Empty;
                }
				else
				{
                    // The integer Random.Range excludes its maximum. The second rate state picks
                    // indices 0–2, which are Blinking, Head and MoveEye. The first rate state
                    // picks 2–3, MoveEye and Legs. The second state wins when both are set.
                    if (isSecondRateAnimation)
                        rndAnim = animations[Random.Range(0, 3)];
                    else if (isFirstRateAnimation)
                        rndAnim = animations[Random.Range(2, 4)];
                    else
                        rndAnim = animations[Random.Range(0, animations.Length)];

                    // A repeat returns without resetting the timer and is rerolled next frame; a
                    // queued click clip skips this check.
                    if (rndAnim == lastAnim)
                        return;
                }

                lastAnim = rndAnim;

                StartCoroutine(RunAnimation(rndAnim));

                timer = 0;
                delta = 3;
            }
        }

        void OnDestroy()
        {
            if (animation != null)
                animation.Stop();
        }

        /// <summary>
        /// Ignored while a jump plays. Otherwise it plays Rezet and queues a random jump with a 0.1
        /// s delay, so Update starts the jump once Rezet finishes.
        /// </summary>
        public void OnClick()
        {
            UserPreferences.instance.SetEvent("owl/click", null);

            if (playingAnimation == "Jump" || playingAnimation == "Jump2")
                return;

            if (animation != null)
                animation.Stop();

            StartCoroutine(RunAnimation("Rezet"));

            string rndAnim = animationsClick[Random.Range(0, animationsClick.Length)];

            nextAnimation = rndAnim;
            delta = 0.1f;
        }

        /// <summary>
        /// _isRateJump halts Update's idle picks until AnimateRate clears it.
        /// </summary>
        public void ShowAnimations(params string[] list)
        {
            _isRateJump = true;
            StartCoroutine(AnimateRate(list));

        }     
        

        IEnumerator  AnimateRate(params string[] list)
        {
            // Rezet is skipped when a Jump is already playing.
            if(playingAnimation != "Jump")
                yield return StartCoroutine(Animate("Rezet"));

            int count = list.Length;
            for (int i = 0; i < count; i++)
            {
                playingAnimation = list[i];

                animation.Play(list[i]);

                while (animation.isPlaying)
                {
                    yield return new WaitForSeconds(0.25f);
                }

                playingAnimation = string.Empty;
            }


            _isRateJump = false;
            delta = 0.1f;
        }
    }
}
