// Working replacement of the RhythmTool song-analysis package, written from its callers in src/:
// spectrum per frame (FFT from NWaves), onsets by spectral flux in four bands, tempo, changes,
// and playback that raises the providers' events frame by frame.
using System;
using System.Collections.Generic;
using System.Linq;
using NWaves.Transforms;
using UnityEngine;
using UnityEngine.Events;

public enum OnsetType { Low, Mid, High, All }

public class Beat { }

public class Onset
{
    public int index;
    public float strength;
    /// <summary>0 to 8: in how many of the windows ±2, ±4, … ±256 frames this onset is the strongest.</summary>
    public int rank;

    public static explicit operator float(Onset onset) => onset == null ? 0 : onset.strength;
}

public class AnalysisData
{
    /// <summary>Per frame.</summary>
    public float[] magnitude = new float[0];
    public Dictionary<int, Onset> onsets = new Dictionary<int, Onset>();
    internal float[] flux = new float[0];

    public Onset GetOnset(int index) => onsets.TryGetValue(index, out Onset o) ? o : null;

    /// <summary>A local flux peak (±3 frames) above 1.5 × the mean over ±30 frames and above a floor.</summary>
    internal void FindOnsets()
    {
        onsets.Clear();
        float floor = flux.Length == 0 ? 0 : flux.Max() * 0.05f;
        for (int i = 0; i < flux.Length; i++)
        {
            if (flux[i] <= floor) continue;
            bool peak = true;
            for (int j = Math.Max(0, i - 3); j <= Math.Min(flux.Length - 1, i + 3) && peak; j++)
                peak = j == i || flux[j] < flux[i] || (flux[j] == flux[i] && j > i);
            if (!peak) continue;
            int from = Math.Max(0, i - 30), to = Math.Min(flux.Length - 1, i + 30);
            float mean = 0;
            for (int j = from; j <= to; j++) mean += flux[j];
            mean /= to - from + 1;
            if (flux[i] > 1.5f * mean) onsets[i] = new Onset { index = i, strength = flux[i] - mean };
        }
        foreach (Onset o in onsets.Values)
            for (int w = 2; w <= 256; w *= 2)
                if (onsets.Values.All(x => x == o || Math.Abs(x.index - o.index) > w || x.strength < o.strength)) o.rank++;
    }
}

public class RhythmEventProvider : MonoBehaviour
{
    /// <summary>Frames ahead of playback at which onOnset is raised.</summary>
    public int offset;
    public UnityEvent<string, int> onSongLoaded = new UnityEvent<string, int>();
    public UnityEvent<int, float, float, float> timingUpdate = new UnityEvent<int, float, float, float>();
    public UnityEvent<OnsetType, Onset> onOnset = new UnityEvent<OnsetType, Onset>();
    public UnityEvent onSongEnded = new UnityEvent();
}

public class RhythmTool : MonoBehaviour
{
    const int Hop = 1024, Window = 2048;
    public AnalysisData low = new AnalysisData(), mid = new AnalysisData(), high = new AnalysisData(), all = new AnalysisData();
    public bool songLoaded { get; private set; }
    public bool isPlaying { get; private set; }
    public int totalFrames { get; private set; }
    public int lastFrame { get; private set; }
    public int currentFrame { get; private set; }
    public float interpolation { get; private set; }
    /// <summary>A frame lasts 1024/44100 s whatever the clip's rate.</summary>
    public float frameLength => Hop / 44100f;
    public event Action SongLoaded;

    AudioClip clip;
    bool pending, ended;
    float seconds;
    int onsetsRaised = -1, beatPeriod, firstBeat;
    float[] change = new float[0];
    SortedSet<int> changes = new SortedSet<int>();

    /// <summary>Stops at frame 0; the analysis runs in the next Update.</summary>
    public void NewSong(AudioClip audioClip)
    {
        clip = audioClip;
        Pause();
        songLoaded = ended = false;
        pending = true;
        seconds = interpolation = 0;
        currentFrame = 0;
        onsetsRaised = -1;
    }

    public void Play()
    {
        isPlaying = true;
        GetComponent<AudioSource>()?.Play();
    }

    public void Pause()
    {
        isPlaying = false;
        GetComponent<AudioSource>()?.Stop();
    }

    public void UnPause() => Play();

    public float TimeSeconds(int index) => index * frameLength;

    public int IsBeat(int index) => beatPeriod > 0 && index >= firstBeat && index < totalFrames && (index - firstBeat) % beatPeriod == 0 ? 1 : 0;

    public bool IsChange(int index) => changes.Contains(index);

    /// <summary>The signed change at the first change at or after index; 0 when there is none.</summary>
    public float NextChange(int index) => changes.Where(c => c >= index).Select(c => change[c]).FirstOrDefault();

    void Update()
    {
        if (pending)
        {
            pending = false;
            Analyse();
            songLoaded = true;
            SongLoaded?.Invoke();
            foreach (RhythmEventProvider p in GetComponents<RhythmEventProvider>()) p.onSongLoaded.Invoke(clip.name, totalFrames);
            return;
        }
        if (!isPlaying || !songLoaded) return;
        seconds += Time.deltaTime;
        float f = seconds / frameLength;
        currentFrame = Math.Min((int)f, Math.Max(0, totalFrames - 1));
        interpolation = f - (int)f;
        float beatTime = beatPeriod == 0 ? 0 : (((currentFrame - firstBeat) % beatPeriod + beatPeriod) % beatPeriod + interpolation) / beatPeriod;
        AnalysisData[] bands = Bands;
        foreach (RhythmEventProvider p in GetComponents<RhythmEventProvider>())
        {
            p.timingUpdate.Invoke(currentFrame, interpolation, beatPeriod, beatTime);
            for (int i = onsetsRaised + 1; i <= currentFrame + p.offset; i++)
                for (int b = 0; b < bands.Length; b++)
                    if (bands[b].GetOnset(i) is Onset o) p.onOnset.Invoke((OnsetType)b, o);
        }
        onsetsRaised = Math.Max(onsetsRaised, currentFrame + GetComponent<RhythmEventProvider>()?.offset ?? 0);
        if (currentFrame >= totalFrames - 1 && !ended)
        {
            ended = true;
            Pause();
            foreach (RhythmEventProvider p in GetComponents<RhythmEventProvider>()) p.onSongEnded.Invoke();
        }
    }

    /// <summary>The bands in the order of OnsetType.</summary>
    AnalysisData[] Bands => new[] { low, mid, high, all };

    /// <summary>Hann-windowed spectra every 1024/44100 s; band magnitudes and spectral flux; onsets, tempo and changes.</summary>
    void Analyse()
    {
        var data = new float[clip.samples * clip.channels];
        clip.GetData(data, 0);
        var mono = new float[clip.samples];
        for (int i = 0; i < data.Length; i++) mono[i / clip.channels] += data[i] / clip.channels;
        float hop = clip.frequency * (float)Hop / 44100f;
        totalFrames = (int)(clip.samples / hop);
        lastFrame = totalFrames - 1;
        AnalysisData[] bands = Bands;
        foreach (AnalysisData b in bands) { b.magnitude = new float[totalFrames]; b.flux = new float[totalFrames]; }
        int lowTop = (int)(300f * Window / clip.frequency), midTop = (int)(3000f * Window / clip.frequency);
        var fft = new RealFft(Window);
        float[] frame = new float[Window], spectrum = new float[Window / 2 + 1], previous = new float[Window / 2 + 1];
        for (int f = 0; f < totalFrames; f++)
        {
            int start = (int)(f * hop);
            for (int k = 0; k < Window; k++)
                frame[k] = start + k < mono.Length ? mono[start + k] * (float)(0.5 - 0.5 * Math.Cos(2 * Math.PI * k / (Window - 1))) : 0;
            fft.MagnitudeSpectrum(frame, spectrum);
            for (int k = 0; k < spectrum.Length; k++)
            {
                float rise = Math.Max(0, spectrum[k] - previous[k]);
                AnalysisData band = k < lowTop ? low : k < midTop ? mid : high;
                band.magnitude[f] += spectrum[k];
                band.flux[f] += rise;
                all.magnitude[f] += spectrum[k];
                all.flux[f] += rise;
            }
            Array.Copy(spectrum, previous, spectrum.Length);
        }
        foreach (AnalysisData b in bands) b.FindOnsets();
        FindTempo();
        FindChanges();
    }

    /// <summary>The lag between 60 and 180 BPM at which the flux correlates most with itself; beats from the first onset.</summary>
    void FindTempo()
    {
        float[] flux = all.flux;
        float best = 0;
        beatPeriod = 0;
        for (int lag = (int)Math.Round(60 / 180f / frameLength); lag <= (int)Math.Round(60 / 60f / frameLength) && lag < flux.Length; lag++)
        {
            float sum = 0;
            for (int i = 0; i + lag < flux.Length; i++) sum += flux[i] * flux[i + lag];
            sum /= flux.Length - lag;
            if (sum > best) { best = sum; beatPeriod = lag; }
        }
        firstBeat = all.onsets.Count == 0 ? 0 : all.onsets.Keys.Min();
    }

    /// <summary>Where the mean magnitude of the next 2 s differs most, within ±2 s, from that of the last 2 s.</summary>
    void FindChanges()
    {
        int w = (int)Math.Round(2 / frameLength);
        change = new float[totalFrames];
        changes.Clear();
        var sum = new double[totalFrames + 1];
        for (int i = 0; i < totalFrames; i++) sum[i + 1] = sum[i] + all.magnitude[i];
        float threshold = totalFrames == 0 ? 0 : 0.2f * (float)(sum[totalFrames] / totalFrames);
        for (int i = w; i + w <= totalFrames; i++)
            change[i] = (float)((sum[i + w] - sum[i]) / w - (sum[i] - sum[i - w]) / w);
        for (int i = w; i + w <= totalFrames; i++)
        {
            if (Math.Abs(change[i]) <= threshold) continue;
            bool largest = true;
            for (int j = Math.Max(0, i - w); j < Math.Min(totalFrames, i + w + 1) && largest; j++)
                largest = j == i || Math.Abs(change[j]) < Math.Abs(change[i]) || (Math.Abs(change[j]) == Math.Abs(change[i]) && j > i);
            if (largest) changes.Add(i);
        }
    }

    /// <summary>The all-band magnitude and its onsets for the next 100 frames.</summary>
    public void DrawDebugLines()
    {
        for (int i = 0; i < 100 && currentFrame + i + 1 < totalFrames; i++)
        {
            int f = currentFrame + i;
            Debug.DrawLine(new Vector3(i, all.magnitude[f]), new Vector3(i + 1, all.magnitude[f + 1]), Color.white);
            if (all.GetOnset(f) is Onset o) Debug.DrawLine(new Vector3(i, 0), new Vector3(i, o.strength), Color.red);
        }
    }
}
