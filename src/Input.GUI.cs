/*
 * Two frame-driven countdowns. StopWatch counts down seconds and raises End once when it reaches
 * zero. DurationClock shrinks an image's fill from remaining/total toward zero as time passes.
 */
using System;
using JellyTools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace PirateKings.Input.GUI {
    public class StopWatch : MonoBehaviour {
        private float _remaining;
        private bool _running;

        public event Action End;
        /// <summary>
        /// Rounds up, so 2.1 s left shows as 3, and only a countdown that has fully reached zero
        /// shows 0.
        /// </summary>
        public int RemainingSeconds => (int)Math.Ceiling(_remaining);

        public void StartTimer(int seconds) {
            _remaining = seconds;
            _running = true;
        }

        void Update() {
            if (!_running)
                return;
            _remaining = Math.Max(0, _remaining - Time.deltaTime);
            if (_remaining > 0)
                return;
            _running = false;
            // Clearing _running first means End fires once per StartTimer, and Update does nothing
            // more until the timer is started again.
            End.SafeInvoke();
        }
    }

    public class DurationClock : MonoBehaviour {
        [SerializeField] private Image _fill;
        private float _remaining;
        private float _total;

        public void StartTimer(int remaining, int total) {
            _remaining = remaining;
            _total = total;
            _fill.fillAmount = _remaining / _total;
        }

        void Update() {
            // A total of zero means StartTimer hasn't run yet, so the fill is left as it is.
            if (_total == 0)
                return;
            _remaining = Math.Max(0, _remaining - Time.deltaTime);
            _fill.fillAmount = _remaining / _total;
        }
    }
}
