using UnityEngine;

/// <summary>
/// Software release stages, numbered from DEVTEST at 0 to REVIEWERRELEASE at 7.
/// </summary>
public enum SWVersionType{
    DEVTEST,
    USERTEST,
    PREALPHA,
    ALPHA,
    BETA,
    RELEASECANDIDATE,
    RELEASE,
    REVIEWERRELEASE
}
