/*
 * Each frame, reads the listener's 128-bin spectrum from channel 0 with a Hamming window. The
 * first bin times 100 is published through the static spectrumValue.
 */
using UnityEngine;

public class AudioSpectrum : MonoBehaviour
{
    public static float spectrumValue {get; private set;}
    private float[] m_audioSpectrum;

    void Update()
    {
        AudioListener.GetSpectrumData(m_audioSpectrum, 0, FFTWindow.Hamming);

        if (m_audioSpectrum != null && m_audioSpectrum.Length > 0)
        {
            spectrumValue = m_audioSpectrum[0] * 100;
        }

    }
    void Start()
    {
        
        m_audioSpectrum = new float[128];
    }
}
