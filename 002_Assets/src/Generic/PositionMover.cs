using UnityEngine;

namespace Generic
{
    public class PositionMoverAndRepeater : MonoBehaviour
    {
        [SerializeField] private Vector3 localPositionStart;
        [SerializeField] private Vector3 localPositionEnd;
        [SerializeField] private float speed;

        // Start is called before the first frame update
        private void Start()
        {
            // The serialized start value is replaced with the position at Start, so only
            // localPositionEnd matters in the inspector.
            localPositionStart = transform.localPosition;
        }

        // Update is called once per frame
        private void FixedUpdate()
        {
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, localPositionEnd, speed * Time.deltaTime);

            // On arrival it snaps back to the start, which repeats a one-way move.
            if (transform.localPosition == localPositionEnd) transform.localPosition = localPositionStart;
        }
    }
}
