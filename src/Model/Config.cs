/*
 * Holds a set of options as static integer codes plus one hotkey string, and loads and saves them
 * through VStart.Common.My under string keys. LoadConfig fills every property, supplying a default
 * for each key. SaveConfig writes each property back as text under the same key. Both methods end
 * by passing the StartUp flag to RegistryHelper.SetAutoRun. GetIconSize turns the stored IconSize
 * code into a pixel size.
 */
using System.Runtime.CompilerServices;

namespace VStart.Model
{
    public static class Config
    {
        /// <summary>
        /// Each backing field is read and written only through its property below. Until LoadConfig
        /// runs, the fields keep the language defaults of 0 and null, so StartUp reads 0 even
        /// though its loaded default is 1.
        /// </summary>
        private static int startUp;

        private static int startMenu;

        private static int showAtTray;

        private static int alwaysTop;

        private static int startHide;

        private static int runHide;

        private static int autoHide;

        private static int doubleClickMode;

        private static int showAtMiddle;

        private static int noAni;

        private static int mouseWheel;

        /// <summary>
        /// This holds a code, not a pixel count; GetIconSize maps it to 32, 48 or 64.
        /// </summary>
        private static int iconSize;

        private static int language;

        private static int perMode;

        /// <summary>
        /// This is the only option kept as text rather than an integer code, and SaveConfig passes
        /// it on without conversion.
        /// </summary>
        private static string shHotKey;

        /// <summary>
        /// Each property below only reads or writes its backing field. Nothing clamps or checks the
        /// value, so an out-of-range code is kept and later saved exactly as given.
        /// </summary>
        public static int StartUp
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return startUp;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                startUp = value;
            }
        }

        public static int StartMenu
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return startMenu;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                startMenu = value;
            }
        }

        public static int ShowAtTray
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return showAtTray;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                showAtTray = value;
            }
        }

        public static int AlwaysTop
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return alwaysTop;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                alwaysTop = value;
            }
        }

        public static int StartHide
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return startHide;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                startHide = value;
            }
        }

        public static int RunHide
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return runHide;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                runHide = value;
            }
        }

        public static int AutoHide
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return autoHide;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                autoHide = value;
            }
        }

        public static int DoubleClickMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return doubleClickMode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                doubleClickMode = value;
            }
        }

        public static int ShowAtMiddle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return showAtMiddle;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                showAtMiddle = value;
            }
        }

        public static int NoAni
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return noAni;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                noAni = value;
            }
        }

        public static int MouseWheel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mouseWheel;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mouseWheel = value;
            }
        }

        public static int IconSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return iconSize;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                iconSize = value;
            }
        }

        public static int Language
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return language;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                language = value;
            }
        }

        public static int PerMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return perMode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                perMode = value;
            }
        }

        public static string SHHotKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return shHotKey;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                shHotKey = value;
            }
        }

        /// <summary>
        /// Reads each option by key, with the second argument as its fallback, and assigns it
        /// through its property. It then applies StartUp to autorun so that setting matches the
        /// loaded value. Call this before reading any property, or the values are still 0 and null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadConfig()
        {
            StartUp = VStart.Common.My.GetSetting("StartUp", 1);
            StartMenu = VStart.Common.My.GetSetting("StartMenu", 1);
            ShowAtTray = VStart.Common.My.GetSetting("ShowAtTray", 1);
            AlwaysTop = VStart.Common.My.GetSetting("AlwaysTop", 0);
            StartHide = VStart.Common.My.GetSetting("StartHide", 0);
            RunHide = VStart.Common.My.GetSetting("RunHide", 0);
            AutoHide = VStart.Common.My.GetSetting("AutoHide", 1);
            DoubleClickMode = VStart.Common.My.GetSetting("DoubleClickMode", 0);
            ShowAtMiddle = VStart.Common.My.GetSetting("ShowAtMiddle", 0);
            NoAni = VStart.Common.My.GetSetting("NoAni", 0);
            // The key string differs from the property name, and SaveConfig uses the same string.
            // A change here must be made there too, or load and save would use different keys.
            MouseWheel = VStart.Common.My.GetSetting("MouseWhell", 0);
            IconSize = VStart.Common.My.GetSetting("IconSize", 1);
            Language = VStart.Common.My.GetSetting("Language", 0);
            PerMode = VStart.Common.My.GetSetting("PerMode", 1);
            // Unlike the integer options, the fallback here is a string value, so a different
            // GetSetting overload is called.
            SHHotKey = VStart.Common.My.GetSetting("SHHotKey", "Win+~");
            // Only the exact value 1 counts as enabled; 0, 2 or any other code passes false.
            VStart.Controller.RegistryHelper.SetAutoRun("VStart6", VStart.Common.My.Me, StartUp == 1);
        }

        /// <summary>
        /// Converts the IconSize code to pixels: 0 gives 32, 2 gives 64, and the loaded default
        /// code 1 gives 48.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetIconSize()
        {
            switch (IconSize)
            {
                case 0:
                    return 32;
                case 2:
                    return 64;
                // Every other value also lands here, so a stored 5 or -1 yields 48 instead of
                // failing.
                default:
                    return 48;
            }
        }

        /// <summary>
        /// Mirrors LoadConfig by writing every property under the same key it was read from.
        /// Integers go through ToString, so a code of 2 is saved as "2". Changing a property alone
        /// does not persist it, because nothing is written until this runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveConfig()
        {
            VStart.Common.My.SaveSetting("StartUp", StartUp.ToString());
            VStart.Common.My.SaveSetting("StartMenu", StartMenu.ToString());
            VStart.Common.My.SaveSetting("ShowAtTray", ShowAtTray.ToString());
            VStart.Common.My.SaveSetting("AlwaysTop", AlwaysTop.ToString());
            VStart.Common.My.SaveSetting("StartHide", StartHide.ToString());
            VStart.Common.My.SaveSetting("RunHide", RunHide.ToString());
            VStart.Common.My.SaveSetting("AutoHide", AutoHide.ToString());
            VStart.Common.My.SaveSetting("DoubleClickMode", DoubleClickMode.ToString());
            VStart.Common.My.SaveSetting("ShowAtMiddle", ShowAtMiddle.ToString());
            VStart.Common.My.SaveSetting("NoAni", NoAni.ToString());
            VStart.Common.My.SaveSetting("MouseWhell", MouseWheel.ToString());
            VStart.Common.My.SaveSetting("IconSize", IconSize.ToString());
            VStart.Common.My.SaveSetting("Language", Language.ToString());
            VStart.Common.My.SaveSetting("PerMode", PerMode.ToString());
            // This value is passed without ToString; if LoadConfig never ran and no caller set it,
            // it is still null here.
            VStart.Common.My.SaveSetting("SHHotKey", SHHotKey);
            // This repeats the call that ends LoadConfig, so both loading and saving leave autorun
            // in step with the current StartUp value. A StartUp change made through the property
            // takes effect here.
            VStart.Controller.RegistryHelper.SetAutoRun("VStart6", VStart.Common.My.Me, StartUp == 1);
        }
    }
}
