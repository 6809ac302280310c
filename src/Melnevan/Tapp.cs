/*
 * Registers a swipe recognizer with TouchKit while this component is enabled, logs each recognized
 * swipe direction, and removes the recognizer again on disable.
 */
using UnityEngine;
using Melnevan;

namespace Melnevan
{
    public class Tapp : MonoBehaviour
    {
        private TKSwipeRecognizer recognizer;
        private void OnEnable()
        {
            // A new recognizer is built on each enable, so OnDisable removes the one added last.
            recognizer = new TKSwipeRecognizer(0.2f);
            recognizer.timeToSwipe = 0;
            recognizer.gestureRecognizedEvent += r =>
            {
                Debug.Log(r.completedSwipeDirection);
            };

            TouchKit.addGestureRecognizer(recognizer);

        }

        private void OnDisable()
        {
            TouchKit.removeGestureRecognizer(recognizer);
        }

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
