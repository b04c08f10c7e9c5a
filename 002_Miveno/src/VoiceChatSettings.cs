/*
 * Serializable voice chat options: send type, mixer group, sample size and a default Frequency of
 * 16000.
 */
using Miveno.Chatbots.Team.Core;
using UnityEngine;

[System.Serializable]
public class VoiceChatSettings
{
    public PackageSendType PackageSendType;
    public UnityEngine.Audio.AudioMixerGroup AudioMixerGroup;
    public int SampleSize = 100;
    public int Frequency = 16000;
}
