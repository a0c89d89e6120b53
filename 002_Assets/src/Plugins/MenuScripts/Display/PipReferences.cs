/*
 * Holds the pip's rotation and position transforms and its label, which PipGuideHandler sets on
 * each spawned pip.
 */
using TMPro;
using UnityEngine;

namespace Display
{
    public class PipReferences : MonoBehaviour
    {
        [SerializeField] public Transform pipRotationOffset;
        [SerializeField] public Transform pipPositionOffset;
        [SerializeField] public TextMeshProUGUI pipTextField;
    }
}
