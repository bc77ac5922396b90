/*
 * A singleton MonoBehaviour that plays effects, speech and looping music through the AudioSource
 * components on its own GameObject, indexed by role as the region comment lists. Awake keeps the
 * first instance across scene loads, destroys duplicates, and loads volume and speech speed from
 * PlayerPrefs; SaveVolumeOptions writes them back. DOTween handles timing: delayed calls fire
 * completion callbacks after a clip's length, chain speech clips, and delay and fade music. Stop
 * kills pending callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System;

#pragma warning disable 0649

public class AudioManager : MonoBehaviour
{
	/// <summary>
	/// Filled by GetComponents in Awake, so the order of the AudioSource components decides which
	/// index serves effects, speech and music.
	/// </summary>
	private AudioSource[] audioSources;

	public bool soundOn = true, speechOn = true;

	#region Cxema Zvuka
	//[AudioSources]
	//[0] - Звуковые эффекты
	//[1] - Озвучка
	//[2] - Фоновая музыка
	#endregion

	#region AudioSources
	[Header("Sounds")]
	public AudioClip rollWheel;
	public AudioClip sectorBankrot;
	public AudioClip boxIsEmpty;
	public AudioClip boxWithMoney;
	public AudioClip open;
	public AudioClip roundWin;
	public AudioClip sector2x;
	public AudioClip sectorPlus;
	public AudioClip sectorPrize;
	public AudioClip sectorZero;
	public AudioClip sectorKey;
	public AudioClip carWin;
	#endregion

	[Header("Music")]
	public AudioClip menuBkg;
	public AudioClip roomMusic;
	public AudioClip roomMusicNewYear;
	public AudioClip gameMusic;

	[Header("Leader")]
	[SerializeField]
	private LeaderSoundsData[] leaders;
	[HideInInspector] public int selectedSpeechIndex;
	/// <summary>
	/// Returns the entry at selectedSpeechIndex; assigning to it has no effect.
	/// </summary>
	[HideInInspector]
	public LeaderSoundsData leader
	{
		get
		{
			return leaders[selectedSpeechIndex];
		}
		set
		{

		}
	}

	/// <summary>
	/// Holds the delayed callbacks scheduled by PlaySound so that Stop can kill them.
	/// </summary>
	private List<Tween> callbacks;

	public static AudioManager get { get; private set; }
	public static AudioManager Instance { get { return get; } }

	//Громкость
	public float musicVolume = 1, fxVolume = 1, speechVolume = 1;

	//Скорость речи
	public float speechSpeed = 1;

	//Sequence
	Sequence speechSequence;

	//Отложенный запуск музыки
	Tween musicDelayedCall;

	//Текущая громкость фоновой музыки
	float currentMusicVolume;

	protected AudioManager()
	{
	}
	
	//Создание экземпляра при запуске
	void Awake()
	{
		audioSources = GetComponents<AudioSource>();
		callbacks = new List<Tween>();

		if (get == null)
		{
			get = this;
		}
		else if (get != this)
		{
			Destroy(gameObject);
		}

		DontDestroyOnLoad(gameObject);

		musicVolume = PlayerPrefs.GetFloat("musicVolume", 1);
		fxVolume = PlayerPrefs.GetFloat("fxVolume", 1);
		speechVolume = PlayerPrefs.GetFloat("speechVolume", 1);
		speechSpeed = PlayerPrefs.GetFloat("speechSpeed", 1);
	}

	public AudioClip GetRandomClip(params AudioClip[] audios)
	{
		int size = audios.Length;
		// The int overload of Random.Range excludes the maximum, so the index falls between 0 and
		// size-1; the array needs at least one clip.
		int index = UnityEngine.Random.Range(0, size);

		return audios[index];
	}
	
	//Воспроизвести последовательность речевых фраз
	public void PlaySpeechSequence(params AudioClip[] audios)
	{
		if (speechOn == false || soundOn == false)
		{
			return;
		}

		// Source 1 is the speech source, and it receives the speech volume and pitch.
		int speechIndex = 1;
		int size = audios.Length;
		float duration = 0f;

		audioSources[speechIndex].volume = speechVolume;
		audioSources[speechIndex].pitch = speechSpeed;

		//---------------------------------------------------
		speechSequence = DOTween.Sequence();
		// The first clip plays after a tiny delay as the sequence's opening step.
		speechSequence.Append(DOVirtual.DelayedCall(0.01f, () =>
		{
        	audioSources[speechIndex].PlayOneShot(audios[0]);
		}));

		// Each later clip is appended with a delay equal to the previous clip's length divided by
		// speechSpeed, because pitch changes playback speed. For example, a 2 s clip at speed 1.5
		// starts the next clip about 1.33 s later.
		for (int i = 0; i < size-1; i++)
		{
			// Copying i keeps each lambda bound to its own index instead of the loop's final
			// value.
			int loopI = i;
			duration = audios[loopI].length / speechSpeed;
			speechSequence.Append(DOVirtual.DelayedCall(duration, () =>
			{
				audioSources[speechIndex].PlayOneShot(audios[loopI+1]);
			}));
		}
		//---------------------------------------------------

		speechSequence.Play();
	}

	//Воспроизвести речевую фразу
	public void PlaySpeech(AudioClip audio, int index = 0)
	{
		if (speechOn == false)
		{
			return;
		}

		PlaySound(audio, index, null, 1, true);
	}
	
	//Воспроизвести звук
	public void PlaySound(AudioClip audio, int index = 0, TweenCallback callback = null, float volume = 1, bool isSpeech = false)
	{
		if (soundOn == true)
		{
			// For speech, the callback delay is scaled the same way: a 3 s clip at speed 2 fires
			// the callback after 1.5 s.
			float callDelay = audio.length;
			if (isSpeech == true)
			{
				volume *= speechVolume;
				audioSources[index].pitch = speechSpeed;
				callDelay = audio.length / speechSpeed;
			}
			else
			{
				volume *= fxVolume;
				audioSources[index].pitch = 1;
			}

			audioSources[index].volume = volume;
			audioSources[index].PlayOneShot(audio);

			if (callback != null)
			{
				callbacks.Add(DOVirtual.DelayedCall(callDelay, callback));
			}
		}
		else if (callback != null)
		{
			callback();
		}
	}

	//Воспроизвести музыку
	public void PlayMusic(AudioClip audio, float volume = 1)
	{
		if (soundOn == true)
		{
			// Music starts after 2.5 s and fades from 0 to volume times musicVolume over 1 s.
			// currentMusicVolume keeps the unscaled volume so ChangeMusicVolume can rescale it.
			musicDelayedCall = DOVirtual.DelayedCall(2.5f, () =>
			{
				AudioSource source = audioSources[2];
				source.clip = audio;
				source.loop = true;
				source.Play();

				source.volume = 0;
				source.DOFade(volume * musicVolume, 1);

				currentMusicVolume = volume;
			});
		}
	}

	//Остановить проигрывание
	public void Stop(int index = 0, float fadeTime = 1f, TweenCallback callback = null)
	{
		// Kills every pending PlaySound callback whatever the index; Kill(false) means they do not
		// complete.
		foreach (Tween tween in callbacks)
		{
			tween.Kill(false);
		}
		callbacks.Clear();

		// A zero fade stops the source at once and leaves speechSequence running; a nonzero fade
		// kills the sequence first, then fades out and stops.
		if(fadeTime == 0f)
		{
			audioSources[index].Stop();
			if (callback != null)
			{
				callback();
			}
		}
		else
		{
			if(speechSequence != null)
			{
				speechSequence.Kill(false);
				speechSequence = null;
			}

			AudioSource source = audioSources[index];
			source.DOFade(0, fadeTime).OnComplete(() =>
			{
				source.Stop();
				if (callback != null)
				{
					callback();
				}
			});
		}
	}

	//Остановить музыку
	public void StopMusic()
	{
		// Killing the delayed start prevents music from beginning after it has been stopped.
		musicDelayedCall.Kill();
		AudioSource source = audioSources[2];
			source.DOFade(0, 0.2f).OnComplete(() =>
			{
				source.Stop();
			});
	}

	//Изменить громкость музыки
	public void ChangeMusicVolume(float newVolume)
	{
		musicVolume = newVolume;
		// For example, currentMusicVolume 0.5 with a new volume of 0.8 sets the source to 0.4.
		audioSources[2].volume = currentMusicVolume * musicVolume;
	}

	public void SaveVolumeOptions()
	{
		PlayerPrefs.SetFloat("musicVolume", musicVolume);
		PlayerPrefs.SetFloat("fxVolume", fxVolume);
		PlayerPrefs.SetFloat("speechVolume", speechVolume);
		PlayerPrefs.SetFloat("speechSpeed", speechSpeed);
		PlayerPrefs.Save();
	}
}
