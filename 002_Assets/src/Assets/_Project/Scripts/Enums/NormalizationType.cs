using UnityEngine;

//NOTE: remember to update dictionaries normalizationTypeListings and reverseNormalizationTypeListings when enum is changed
public enum NormalizationType{
    /// <summary>
    /// ZEROTOONE is 0, so it is the default type.
    /// </summary>
    ZEROTOONE,
    MINUSONETOONE,
}
