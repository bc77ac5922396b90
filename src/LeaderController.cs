/*
 * Drives an on-screen host character and its speech bubble. On Awake it picks one of four prefabs
 * from holiday flags on AppodealManager.Instance, then wires a button that toggles the saved audio
 * setting and a bubble click that dismisses the message. The Say overloads, Say2 and SayPoints
 * write text, fade the bubble in, and schedule HideMessage after a duration taken from the text
 * length or from clip lengths. HideMessage fades out and runs the stored callback. The callback,
 * canHideMessage, saying and both delayed tweens are shared fields, so a new message overwrites
 * the previous one's callback and timers.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class LeaderController : MonoBehaviour
{
    /// <summary>
    /// Alpha is faded in and out by the speech methods, and blocksRaycasts is true only while a
    /// shown message can be dismissed by clicking.
    /// </summary>
    public CanvasGroup bubble;
    private Text text;
    /// <summary>
    /// Awake chooses by holiday flag among indices 0 to 3.
    /// </summary>
    public GameObject[] leaderPrefabs;
    private Animator leaderAnimator;
    public Button leaderButton;

    private float fadeDuration = 0.25f;
    /// <summary>
    /// Per-character multiplier used only by the text-only Say overload.
    /// </summary>
    private float sayDuration = 1.0f;

    /// <summary>
    /// Set when fade-in completes and cleared in HideMessage, so clicks during fade-in are ignored
    /// and an auto-hide after a manual skip does nothing.
    /// </summary>
    private bool canHideMessage;
    /// <summary>
    /// Only one callback is held, and each speech call replaces it.
    /// </summary>
    private TweenCallback callback;
    private Tween delayedHideMessage;
    private Tween delayedSayMessage;

    private bool saying; // истина, пока ведущий говорит

    private void Awake()
    {
        text = bubble.GetComponentInChildren<Text>(true);

        // Flags are tested in order, so Halloween wins if several are set, and the standard prefab
        // is used when none is.
        if (AppodealManager.Instance.helloween)
        {
            GameObject newLeader = Object.Instantiate(leaderPrefabs[3]); //helloween
            newLeader.transform.SetParent(transform, false);
            newLeader.SetActive(true);
            leaderAnimator = newLeader.GetComponent<Animator>();
        }
        else if (AppodealManager.Instance.february23 || AppodealManager.Instance.may9)
        {
            GameObject newLeader = Object.Instantiate(leaderPrefabs[2]); //february23  may9
            newLeader.transform.SetParent(transform, false);
            newLeader.SetActive(true);
            leaderAnimator = newLeader.GetComponent<Animator>();
            // Moves this variant to local x = -25 while keeping its y and z.
            Vector3 pos = new Vector3(-25, leaderAnimator.transform.localPosition.y, leaderAnimator.transform.localPosition.z);
            leaderAnimator.transform.localPosition = pos;
        }
        else if (AppodealManager.Instance.newYear)
        {
            GameObject newLeader = Object.Instantiate(leaderPrefabs[1]); //newyear
            newLeader.transform.SetParent(transform, false);
            newLeader.SetActive(true);
            leaderAnimator = newLeader.GetComponent<Animator>();
        }
        else
        {
            GameObject newLeader = Object.Instantiate(leaderPrefabs[0]); //standart
            newLeader.transform.SetParent(transform, false);
            newLeader.SetActive(true);
            leaderAnimator = newLeader.GetComponent<Animator>();
            // включаем футбольную шапку, если идет футбольный чемпионат
            LeaderHat hat = newLeader.GetComponentInChildren<LeaderHat>(true);
            // The hat is only looked for on the standard prefab, and it stays in its prefab state
            // when there is no football cup.
            if (hat != null)
            {
                if (AppodealManager.Instance.footballCup)
                {
                    hat.gameObject.SetActive(true);
                }
            }
        }
        leaderAnimator.gameObject.SetActive(true);
        // Shares lastTimeHideMessage with SkipMessageByClick, so either click blocks this toggle
        // for 2 s; for example, a toggle at 10.0 s ignores a press at 11.5 s (delta 1.5).
        leaderButton.onClick.AddListener(() =>
        {
            float now = Time.time;
            float delta = now - lastTimeHideMessage;
            if (delta < 2.0f) return;
            lastTimeHideMessage = Time.time;
            bool playAudio = UserDataManager.get().leaderPlayAudio;
            leaderAnimator.Play(playAudio ? "audio_off" : "audio_on"); // убрать звук надо сначала, так как есть случаи, когда аниматор не может проиграть "toggle_audio"
            UserDataManager.get().SetLeaderPlayAudio(!playAudio);
        });

        bubble.GetComponent<Button>().onClick.AddListener(SkipMessageByClick);

        bubble.gameObject.SetActive(true);
        // The bubble stays active but invisible, so later fades only change alpha.
        bubble.alpha = 0.0f;

        // Makes the starting idle pose match the saved audio setting.
        if (!UserDataManager.get().leaderPlayAudio)
        {
            leaderAnimator.Play("idle_audio_off");
        }
    }

    /// <summary>
    /// Only in february23 mode, an answer longer than 9 characters moves the tagged hat to a fixed
    /// local position tilted -17 degrees, and nothing here moves it back.
    /// </summary>
    public void MoveHatIfNeed(QuestionData question)
    {
        if (AppodealManager.Instance.february23)
        {
            if (question != null)
            {
                int answerLength = question.answer.Length;
                if (answerLength > 9)
                {
                    GameObject hat = GameObject.FindWithTag("LeaderHat");
                    if (hat!=null)
                    {
                        Vector3 posNew = new Vector3(0.45f, 1.64f, hat.transform.localPosition.z);
                        hat.transform.localPosition = posNew;
                        hat.transform.localRotation = Quaternion.Euler(0, 0, -17);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Last accepted click time, shared by the bubble skip and the host button.
    /// </summary>
    float lastTimeHideMessage;
    private void SkipMessageByClick()
    {
        if (canHideMessage)
        {
            float now = Time.time;
            float delta = now - lastTimeHideMessage;
            if (delta < 0.5f) return;
            lastTimeHideMessage = Time.time;
            // Stops both the delayed speech start and the pending auto-hide before hiding
            // manually.
            delayedSayMessage.Kill();
            delayedHideMessage.Kill();
            if (UserDataManager.get().leaderPlayAudio)
            {
                // With audio on, the bubble hides only from AudioManager's stop completion;
                // without audio, it hides after a flat 0.2 s.
                AudioManager.get.Stop(1, 0.2f, () => { HideMessage(); });
            }
            else
            {
                DOVirtual.DelayedCall(0.2f, HideMessage);
            }
        }
    }

    private float handUpDurationAmount = 0.5f; //hand_up 14 кадров * 0.033 sec = 0.462
    /// <summary>
    /// Plays no clip, and the bubble stays up for length × 0.1 × sayDuration × sayDurationMult
    /// seconds after the fade-in; for example, 20 characters with mult 1.5 give 3 s.
    /// </summary>
    public void Say(string message, TweenCallback callback = null, float sayDurationMult = 1.0f)
    {
        if (leaderAnimator == null) // если скрыт при смене табло и вернулись когда шоу закончилось
        {
            return;
        }
        saying = true;
        this.callback = callback;

        text.text = message;
        if (UserDataManager.get().leaderPlayAudio)
        {
            leaderAnimator.Play("hand_up");
        }

        float sayDurationAmount = message.Length * 0.1f * sayDuration * sayDurationMult; // 55 символов по ~0.1s = 5.5сек + 0.5сек на 0.25 сек появления бабла c текстом

        // The hide timer starts only once the fade-in completes, so the full visible time is
        // fadeDuration plus the computed duration.
        bubble.DOFade(1.0f, fadeDuration).OnComplete(() =>
        {
            canHideMessage = true;
            bubble.blocksRaycasts = true;
            delayedHideMessage = DOVirtual.DelayedCall(sayDurationAmount, () =>
            {
                // Guards against a hide that already happened through a click.
                if (canHideMessage)
                {
                    HideMessage();
                }
            });
        });
    }

    /// <summary>
    /// Point values not listed fall through to index 0, the same clip as 150. The clips queue as
    /// the optional firstAudio, then the spoken value, the points sound and one random saySymbol
    /// clip.
    /// </summary>
    public void SayPoints(string message, int points, TweenCallback callback = null, AudioClip firstAudio = null)
    {
        int index = 0;
        switch (points)
        {
            case 150: index = 0; break;
            case 250: index = 1; break;
            case 300: index = 2; break;
            case 350: index = 3; break;
            case 400: index = 4; break;
            case 450: index = 5; break;
            case 500: index = 6; break;
            case 600: index = 7; break;
            case 700: index = 8; break;
            case 750: index = 9; break;
            case 850: index = 10; break;
            case 950: index = 11; break;
            default: break;
        }
        // pointsValues must hold at least 12 clips for indices 0 to 11.
        AudioClip pointsValue = AudioManager.get.leader.pointsValues[index];
        AudioClip pointsSound = AudioManager.get.leader.points;
        AudioClip leaderSay = AudioManager.get.GetRandomClip(AudioManager.get.leader.saySymbol, AudioManager.get.leader.saySymbol2);
        if (firstAudio != null)
        {
            Say2(message, callback, firstAudio, pointsValue, pointsSound, leaderSay);
        }
        else
        {
            Say2(message, callback, pointsValue, pointsSound, leaderSay);
        }
    }
    /// <summary>
    /// Duration is the sum of clip lengths divided by speechSpeed, halved when audio is off. For
    /// example, clips of 1.2 s and 0.8 s at speed 1 give 2.0 s, plus 0.5 s of hand_up, so the
    /// bubble hides 2.5 s after the fade-in; with audio off it hides after 1.0 s. An empty array
    /// keeps the 1 s default.
    /// </summary>
    public void Say2(string message, TweenCallback callback, params AudioClip[] audios)
    {
        if (leaderAnimator == null) // если скрыт при смене табло и вернулись когда шоу закончилось
        {
            return;
        }
        saying = true;
        this.callback = callback;

        text.text = message;
        float handUpDuration = 0;
        if (UserDataManager.get().leaderPlayAudio)
        {
            leaderAnimator.Play("hand_up");
            handUpDuration = handUpDurationAmount;
        }

        float sayDurationAmount = 1.0f;
        int count = audios.Length;
        if (count > 0)
        {
            sayDurationAmount = 0;
            for (int i = 0; i < audios.Length; i++)
            {
                sayDurationAmount += audios[i].length / AudioManager.get.speechSpeed;
            }
            if (!UserDataManager.get().leaderPlayAudio)
            {
                sayDurationAmount *= 0.5f;
            }
        }

        bubble.DOFade(1.0f, fadeDuration).OnComplete(() =>
        {
            canHideMessage = true;
            bubble.blocksRaycasts = true;
            delayedHideMessage = DOVirtual.DelayedCall(handUpDuration + sayDurationAmount, () =>
            {
                if (canHideMessage)
                {
                    HideMessage();
                }
            });
        });
        if (UserDataManager.get().leaderPlayAudio)
        {
            // Counted from this call rather than from fade-in, so speech begins 0.25 s before the
            // hide timer starts.
            delayedSayMessage = DOVirtual.DelayedCall(handUpDuration, () =>
            {
                AudioManager.get.PlaySpeechSequence(audios);
});
        }
    }

    /// <summary>
    /// durationFactor scales only the display time, not playback. A null clip gives a silent 1 s
    /// bubble.
    /// </summary>
    public void Say(string message, AudioClip audio, TweenCallback callback = null, float durationFactor = 1.0f)
    {
        if (leaderAnimator == null) // если скрыт при смене табло и вернулись когда шоу закончилось
        {
            return;
        }
        saying = true;
        this.callback = callback;
        
        text.text = message;
        var isLeaderSound = UserDataManager.get().leaderPlayAudio;
        float handUpDuration = 0;
        if (isLeaderSound)
        {
            leaderAnimator.Play("hand_up");
            handUpDuration = handUpDurationAmount;
        }

        float sayDurationAmount = 1.0f;
        if (audio != null)
        {
            // For example, a 3 s clip at speechSpeed 1.5 with factor 1 gives 2 s, or 1 s when
            // audio is off.
            sayDurationAmount = audio.length * durationFactor / AudioManager.get.speechSpeed;
            if (!isLeaderSound)
            {
                sayDurationAmount *= 0.5f;
            }
        }

        bubble.DOFade(1.0f, fadeDuration).OnComplete(() =>
        {
            canHideMessage = true;
            bubble.blocksRaycasts = true;
            delayedHideMessage = DOVirtual.DelayedCall(handUpDuration + sayDurationAmount, () =>
            {
                if (canHideMessage)
                {
                    HideMessage();
                }
            });
        });
        if (isLeaderSound && audio != null)
        {
            delayedSayMessage = DOVirtual.DelayedCall(handUpDuration, () =>
            {
                AudioManager.get.PlaySpeech(audio, 1);
            });
        }
    }

    private void HideMessage()
    {
        // Cleared before the animator check, so the bubble stops taking clicks even when the host
        // is gone.
        canHideMessage = false;
        bubble.blocksRaycasts = false;
        if (leaderAnimator == null) // если скрыт при смене табло и вернулись когда шоу закончилось
        {
            return;
        }
        // hand_down is played only from say or hand_up, so an audio-toggle or idle state is not
        // interrupted.
        if (leaderAnimator.GetCurrentAnimatorStateInfo(0).IsName("say") ||
            leaderAnimator.GetCurrentAnimatorStateInfo(0).IsName("hand_up"))
        {
            leaderAnimator.Play("hand_down");
        }

        var tweener = bubble.DOFade(0.0f, fadeDuration);
        if (callback != null)
        {
            // The callback field is read when the fade-out ends, so a speech started during those
            // 0.25 s replaces what gets called.
            tweener.OnComplete(() => {
            saying = false;
                callback();
            });
        }
        else
        {
            // Without a callback, IsSaying turns false at once instead of after the fade-out.
            saying = false;
        }
        
    }

    /// <summary>
    /// Polls the saying flag, which is true from any speech call until HideMessage clears it.
    /// </summary>
    public bool IsSaying()
    {
        return saying;
    }
}
