/*
 * Simulates opening and closing the side menu. Each call raises its start and finished events back
 * to back, and IsDraggableUiOpen records whether the menu is open.
 */
using System;
using JellyTools.Extensions;

namespace PirateKings.GUI.MainMenu {
    public enum MainMenuStateType { Open, ClosedClean }

    public class MainMenuInterface {
        public event Action<MainMenuStateType> SideMenuOpenStart, SideMenuOpened, SideMenuCloseStart, SideMenuClosed;

        public bool IsDraggableUiOpen { get; private set; }

        public void OpenSideMenu() {
            // The flag is set before any open event fires, so open handlers already see the menu
            // as open.
            IsDraggableUiOpen = true;
            SideMenuOpenStart.SafeInvoke(MainMenuStateType.Open);
            SideMenuOpened.SafeInvoke(MainMenuStateType.Open);
        }

        public void CloseSideMenu() {
            SideMenuCloseStart.SafeInvoke(MainMenuStateType.ClosedClean);
            // The flag clears between the two close events, so close-start handlers still see the
            // menu open while close-finished handlers see it closed.
            IsDraggableUiOpen = false;
            SideMenuClosed.SafeInvoke(MainMenuStateType.ClosedClean);
        }
    }
}
