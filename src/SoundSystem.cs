/*
 * Manages three kinds of audio. A static AudioSource on this object plays simple clips, a pool of
 * child AudioSources plays one-shot effects, and a per-file BGM source is created as a child on
 * demand. Each BGM_Source is kept in BGM_AudioSourceWithVolume, and playChains holds the coroutine
 * that will next play it. PlayBGM(BGM_Data) starts IEPlayBGM, which waits, fades in on the first
 * play, plays, and schedules itself again for each remaining loop. EndBGM, IEStopBGM and
 * IEStopBGM_Immidiatly stop that chain and set the data flags. Awake sets the statics, and Start
 * fills the effect pool.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs a BGM's playback data with the AudioSource that plays it; instances are dictionary keys in
/// SoundSystem, so they are matched by reference.
/// </summary>
[System.Serializable]
public class BGM_Source
{
    public BGM_Data Data = new BGM_Data();
    public AudioSource AudioSource = new AudioSource();
    public BGM_Source()
    {

    }
}

public class SoundSystem : MonoBehaviour
{
    /// <summary>
    /// Source used by the static PlayBGM(AudioClip, bool); Awake takes it from this GameObject.
    /// </summary>
    public static AudioSource sAudio;

    /// <summary>
    /// 可独立音量大小的前景目标音源
    /// </summary>
	public static AudioSource sAudioWithVolume;
    /// <summary>
    /// 可独立音量大小的前景目标音源
    /// </summary>
	public List<BGM_Source> BGM_AudioSourceWithVolume = new List<BGM_Source>();

    /// <summary>
    /// Holds the pending play coroutine for each BGM_Source; IEPlayBGM replaces the entry each time
    /// it schedules itself again.
    /// </summary>
    private Dictionary<BGM_Source, Coroutine> playChains = new Dictionary<BGM_Source, Coroutine>();



    /// <summary>
    /// Static pool of effect sources, shared by every SoundSystem, which Start clears and refills.
    /// </summary>
    public static List<AudioSource> AudioSourceWithVolume = new List<AudioSource>();


    /// <summary>
    /// 不受音量控制的背景音音源
    /// </summary>
    public static List<AudioClip> LoopingSFX;

	public static SoundSystem Instance;

	void Awake ()
	{
        sAudio = GetComponent<AudioSource>();//获取Audiosource组件
        Instance = GetComponent<SoundSystem>();
	}

    void Start()
    {
        AudioSourceWithVolume.Clear();
        for (int i = 0; i < transform.childCount; i++)
        {
            // Children whose names contain "BGM", the prefix PlayBGM gives its sources, are kept
            // out of the effect pool.
            if (!transform.GetChild(i).name.Contains("BGM"))
                AudioSourceWithVolume.Add(transform.GetChild(i).GetComponent<AudioSource>());
            Debug.Log(i);
        }
        for (int i = 0; i < AudioSourceWithVolume.Count; i++)
            Debug.Log(AudioSourceWithVolume[i].gameObject.name);
    }
    public void ResetBGMs()
    {
        // Also halts every play chain and any IEStopBGM that is still waiting, so the dictionary
        // is emptied to match.
        StopAllCoroutines();
        playChains.Clear();
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).name.Contains("BGM"))
            {
                // Fades target their AudioSource through SetTarget, so this kills them before the
                // object is destroyed. Killing runs each fade's OnKill, which snaps a fade-in to
                // its volume or stops a fading-out source at once.
                DOTween.Kill(transform.GetChild(i).GetComponent<AudioSource>());
                Destroy(transform.GetChild(i).gameObject);
            }
        }
        BGM_AudioSourceWithVolume.Clear();
    }
	// Update is called once per frame
	void Update ()
	{
		
	}
    /// <summary>
    /// 播放"不受音量控制的背景音"
    /// </summary>
    /// <param name="bgmAudio"></param>
    /// <param name="bLoop"></param>
    public static void PlayBGM(AudioClip bgmAudio, bool bLoop = true)
    {
        if (sAudio)  //对获取结果进行判断，查看音源是否存在
        {
            sAudio.clip = bgmAudio; //将获得的bgm给予clip
            sAudio.loop = bLoop;  //循环播放背景音

            sAudio.Play();//播放背景音

        }
    }
    /// <summary>
    /// Stops every tracked BGM whose StartFrame lies after FrameIndex; jumping back to frame 10
    /// silences a BGM that starts at frame 20. Its delay and fade-out time are zeroed as well.
    /// </summary>
    public void CheckBGMRange(int FrameIndex)
    {
        for(int i = 0; i < BGM_AudioSourceWithVolume.Count; i ++)
        {
            if(FrameIndex < BGM_AudioSourceWithVolume[i].Data.StartFrame)
            {
                BGM_AudioSourceWithVolume[i].Data.EndDelay = 0f;
                BGM_AudioSourceWithVolume[i].Data.FadeOutActionTime = 0f;
                IEStopBGM_Immidiatly(BGM_AudioSourceWithVolume[i]);
            }
        }
    }
    /// <summary>
    /// 播放"受音量控制的前景背景音"
    /// </summary>
    /// <param name="BGMData"></param>
    public void PlayBGM(BGM_Data BGMData)
    {
        // A tracked BGM with the same FileName is reused: its data is replaced and its chain
        // restarted, so no second child is made. The loop does not break, so every match restarts.
        bool bHad = false;
        for (int i = 0; i < BGM_AudioSourceWithVolume.Count; i++)
        {
            if (BGM_AudioSourceWithVolume[i].Data.FileName == BGMData.FileName)
            {
                BGM_AudioSourceWithVolume[i].Data = BGMData;
                StopPlayChain(BGM_AudioSourceWithVolume[i]);
                playChains[BGM_AudioSourceWithVolume[i]] = StartCoroutine(IEPlayBGM(BGM_AudioSourceWithVolume[i]));
                bHad = true;
            }
        }
        if (bHad)
            return;

        // Otherwise a child named "BGM " plus the file name is created; Start and ResetBGMs look
        // for that prefix.
        GameObject BGM = new GameObject("BGM " + BGMData.FileName);
        BGM.transform.SetParent(transform);
        BGM.transform.localPosition = Vector3.zero;
        BGM.AddComponent<AudioSource>();


        BGM_Source BGM_Source = new BGM_Source();
        BGM_Source.AudioSource = BGM.GetComponent<AudioSource>();

        // 預設帶入的data播放名 為檔名
        BGMData.Audio.name = BGMData.FileName;

        BGM_Source.Data = BGMData;
        BGM_Source.AudioSource.clip = BGMData.Audio;

        Debug.Log(BGM_Source.AudioSource.clip.name);
        BGM_AudioSourceWithVolume.Add(BGM_Source);
        playChains[BGM_Source] = StartCoroutine(IEPlayBGM(BGM_Source));
    }
    IEnumerator IEPlayBGM(BGM_Source BGM_Source)
    {
        // LoopTimes -1 means repeat: it becomes int.MaxValue, which the decrement below takes that
        // many passes to use up.
        if (BGM_Source.Data.LoopTimes == -1)
        {
            BGM_Source.Data.LoopTimes = int.MaxValue;
        }
        yield return new WaitForSeconds(BGM_Source.Data.StartDelay + 0.001f);
        if (BGM_Source.AudioSource.clip != null)
        {
            // The fade-in runs only on the first pass of a chain, and only if the BGM has not been
            // ended. Killing the fade runs CompleteFadeIn, which sets the target volume at once.
            if (BGM_Source.Data.FirstPlaying)
            {
                BGM_Source.Data.FirstPlaying = false;

                if (BGM_Source.Data.Ended == false)
                {
                    DOTween.To(() => BGM_Source.AudioSource.volume,
                   x => BGM_Source.AudioSource.volume = x,
                   BGM_Source.Data.FadeIn_ToVolume,
                   BGM_Source.Data.FadeInActionTime).SetEase(Ease.Linear).SetTarget(BGM_Source.AudioSource).OnKill(() => CompleteFadeIn(BGM_Source));
                }
            }
            BGM_Source.AudioSource.Play();
            // Each pass decrements LoopTimes and sets StartDelay to the clip length, so the next
            // Play starts as this one ends. LoopTimes 2 gives three plays. Both values are
            // overwritten on the shared data.
            if (BGM_Source.Data.LoopTimes > 0)
            {
                BGM_Source.Data.LoopTimes--;
                BGM_Source.Data.StartDelay = BGM_Source.Data.Audio.length;
                playChains[BGM_Source] = StartCoroutine(IEPlayBGM(BGM_Source));
            }
        }
        
    }

    /// <summary>
    /// Returns the last tracked BGM with this FileName, or null when none matches.
    /// </summary>
    public BGM_Source GetSpecificBGM(string FileName)
    {
        BGM_Source SpecificBGM = null;
        for (int i = 0; i < BGM_AudioSourceWithVolume.Count; i++)
        {
            if (BGM_AudioSourceWithVolume[i].Data.FileName == FileName)
            {
                SpecificBGM = BGM_AudioSourceWithVolume[i];
            
            }
        }
        return SpecificBGM;
    }
    void CompleteFadeIn(BGM_Source BGM_Source)
    {
        BGM_Source.AudioSource.volume = BGM_Source.Data.FadeIn_ToVolume;
    }
    /// <summary>
    /// 結束BGM
    /// </summary>
    /// <param name="BGM_Source"></param>
    public void EndBGM(BGM_Source BGM_Source)
    {
        // With no fade-out time the source is silenced, stopped and its chain cancelled at once.
        // Otherwise LoopTimes is zeroed, so a pass that is already scheduled plays without
        // rescheduling, and IEStopBGM fades after EndDelay.
        if (BGM_Source.Data.FadeOutActionTime == 0)
        {
            BGM_Source.AudioSource.volume = 0;
            BGM_Source.AudioSource.Stop();
            BGM_Source.Data.LoopTimes = 0;
            StopPlayChain(BGM_Source);
            BGM_Source.Data.Ended = true;
            return;
        }
        BGM_Source.Data.LoopTimes = 0;
        StartCoroutine(IEStopBGM(BGM_Source));
      
    }
    IEnumerator IEStopBGM(BGM_Source BGM_Source)
    {
        yield return new WaitForSeconds(BGM_Source.Data.EndDelay + 0.001f);
        Debug.Log(BGM_Source.AudioSource.volume);
        Debug.Log(BGM_Source.Data.FadeOut_FromVolume);
        Debug.Log(BGM_Source.Data.FadeOutActionTime);
        // With both flags set, a later pass still calls Play but skips the fade-in.
        BGM_Source.Data.FirstPlaying = true;
        BGM_Source.Data.Ended = true;
        // Fades linearly to 0. Completion stops the source, and the kill that follows, automatic
        // or forced, runs IEStopBGM_Immidiatly.
        DOTween.To(() => BGM_Source.AudioSource.volume,
      x => BGM_Source.AudioSource.volume = x,
      0,
      BGM_Source.Data.FadeOutActionTime).SetEase(Ease.Linear).SetTarget(BGM_Source.AudioSource).OnComplete(() => OnFadeEnd(BGM_Source)).OnKill(() => IEStopBGM_Immidiatly(BGM_Source));
    }
    /// <summary>
    /// Silences and stops the source, cancels its pending play and resets the flags so the next
    /// chain counts as a first play.
    /// </summary>
    void IEStopBGM_Immidiatly(BGM_Source BGM_Source)
    {
            BGM_Source.AudioSource.volume = 0;
        BGM_Source.AudioSource.Stop();
        StopPlayChain(BGM_Source);
        BGM_Source.Data.FirstPlaying = true;
        BGM_Source.Data.Ended = true;
    }
    private void StopPlayChain(BGM_Source BGM_Source)
    {
        Coroutine chain;
        // A source with no entry is handled too: TryGetValue fails and Remove does nothing.
        if (playChains.TryGetValue(BGM_Source, out chain) && chain != null)
            StopCoroutine(chain);
        playChains.Remove(BGM_Source);
    }
    void OnFadeEnd(BGM_Source BGM_Source)
    {
        BGM_Source.AudioSource.Stop();
        BGM_Source.Data.FirstPlaying = true;
    }
    public void StopAllBGM()
    {
        for (int i = 0; i < BGM_AudioSourceWithVolume.Count; i++)
        {
            IEStopBGM_Immidiatly(BGM_AudioSourceWithVolume[i]);
        }
    }
    /// <summary>
    /// Uses the first idle pool source at volume 1 without looping; if all of them are busy, the
    /// effect is dropped.
    /// </summary>
    public static void PlaySFX(AudioClip sfxAudio)
    {
        for (int i = 0; i < AudioSourceWithVolume.Count; i++)
        {
            if (AudioSourceWithVolume[i].isPlaying == false)
            {
                AudioSourceWithVolume[i].volume = 1;
                AudioSourceWithVolume[i].loop = false;
                AudioSourceWithVolume[i].clip = sfxAudio;
                AudioSourceWithVolume[i].Play();
                return;
            }
        }
    }
    public static void StopAllSound()
    {
        for (int i = 0; i < AudioSourceWithVolume.Count; i++)
        {
            AudioSourceWithVolume[i].Stop();
            // Clearing the clip leaves each source empty as well as stopped.
            AudioSourceWithVolume[i].clip = null;

        }
    }
    /// <summary>
    /// Same search as the other overload, but with the given volume.
    /// </summary>
    public static void PlaySFX(AudioClip sfxAudio, float volume)
    {
        Debug.Log("Play Audio");
        for (int i = 0; i < AudioSourceWithVolume.Count; i++)
        {
            if (AudioSourceWithVolume[i].isPlaying == false)
            {
                AudioSourceWithVolume[i].volume = volume;
                AudioSourceWithVolume[i].loop = false;
                AudioSourceWithVolume[i].clip = sfxAudio;
                AudioSourceWithVolume[i].Play();
                return;
            }
        }
    } 
}
