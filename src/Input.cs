/*
 * Handles the back key. On a frame when Escape is pressed, AndroidInput calls the OnCloseMenu
 * handlers from the most recently added to the oldest and stops at the first one that returns
 * true, so the newest open view gets the key first.
 */
using System;
using UnityEngine;

namespace PirateKings.Input {
    public class InputLockObject { }

    public class AndroidInput : MonoBehaviour {
        public event Func<bool> OnCloseMenu;

        void Update() {
            if (OnCloseMenu == null || !UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                return;
            var handlers = OnCloseMenu.GetInvocationList();
            for (int i = handlers.Length - 1; i >= 0; i--)
                if (((Func<bool>)handlers[i])())
                    return;
        }
    }
}
