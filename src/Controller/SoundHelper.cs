/*
 * Changes system volume by simulating the media volume keys through user32: each method sends a
 * key-down and a key-up for one virtual key, with the scan code looked up by MapVirtualKey.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace VStart.Controller
{
    public class SoundHelper
    {
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        static extern void keybd_event(byte bVk, byte bScan, uint flags, uint extrainfo);

        [DllImport("user32.dll", EntryPoint = "MapVirtualKey")]
        static extern byte MapVirtualKey(uint wCode, uint wMap);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void VolumeUp()
        {
            // Flag 1 marks an extended key and 3 adds the key-up bit, so each pair makes one full
            // press and the key is not left held.
            keybd_event(0xAF, MapVirtualKey(0xAF, 0), 1, 0);//push VK_VOLUME_UP key
            keybd_event(0xAF, MapVirtualKey(0xAF, 0), 3, 0);//release VK_VOLUME_UP key
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void VolumeDown()
        {
            keybd_event(0xAE, MapVirtualKey(0xAE, 0), 1, 0);//push VK_VOLUME_DOWN key
            keybd_event(0xAE, MapVirtualKey(0xAE, 0), 3, 0);//release VK_VOLUME_DOWN key
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Mute()
        {
            keybd_event(0xAD, MapVirtualKey(0xAD, 0), 1, 0);//push VK_VOLUME_MUTE key
            keybd_event(0xAD, MapVirtualKey(0xAD, 0), 3, 0);//release VK_VOLUME_MUTE key
        }
    }
}
