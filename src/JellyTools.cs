/*
 * Global access points. A static service locator whose properties GameManager.Init fills, and a
 * singleton holder that keeps one instance per pair of type arguments. Both are process-wide
 * static state.
 */
using PirateKings;
using PirateKings.Assets.Scripts.Web_Service;
using PirateKings.Framework.Services;
using PirateKings.GUI.MainMenu;
using PirateKings.Input;

namespace JellyTools {
    public static class JellyServiceLocator {
        public static CkmClient CkmClient { get; set; }
        public static ICoroutineService CoroutineService { get; set; }
        public static AndroidInput AndroidInput { get; set; }
        public static MainMenuInterface MainMenuInterface { get; set; }
        public static GameplayEventBus GameplayEventBus { get; set; }
        public static ResourceManager ResourceManager { get; set; }
        public static AudioManager AudioManager { get; set; }
    }

    public static class JellySingletonHolder<TInterface, TImpl> where TImpl : TInterface, new() {
        private static TInterface _instance;

        public static TInterface Instance {
            // The first read with nothing assigned creates a new TImpl. An assignment, such as the
            // one in IslandManager.Awake, replaces whatever is held, so a caller that read the
            // instance earlier may still hold a different object.
            get => _instance ??= new TImpl();
            set => _instance = value;
        }
    }

    public static class Easing {
        public enum EaseType { EaseInOutQuad }
    }
}
