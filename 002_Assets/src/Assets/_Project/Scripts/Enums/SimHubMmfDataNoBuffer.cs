using UnityEngine;

/// <summary>
/// Same first three fields as SimHubMmfMeta, without the buffer arrays.
/// </summary>
public struct SimHubMmfDataNoBuffer{
    public SimHubMmfRaceHubData RaceHubData;
    public bool SimHubPresent; // determines if the MMF is present at all
    public uint FrameCount;
}
