/*
 * Converts an audio clip to bytes with SavWav.ConvertToBytes and hands them to the caller's
 * callback within the same call, before ExportToWav returns.
 */
using UnityEngine;
using System;

using FullSerializer;

public class AudioExporter : BehaviourBase
{
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    public void ExportToWav(AudioClip clip, Action<byte[]> callback)
    {
        byte[] data = SavWav.ConvertToBytes(clip);
        callback(data);
    }
}
