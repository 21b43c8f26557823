/*
 * Converts colours between HSB form and RGB bytes. Hue is in degrees, and saturation and
 * brightness are fractions from 0 to 1. Both directions define brightness as the largest channel
 * and saturation as the range over it, so values from RGB2HSB read back in HSB2RGB.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace VStart.Controller
{
    public static class ColorHelper
    {
        /// <summary>
        /// sat and bri must lie from 0 to 1, because Convert.ToByte throws OverflowException once a
        /// channel times 255 rounds past 255 or below 0.
        /// </summary>
        public static Color HSB2RGB(double hue, double sat, double bri)
        {
            byte red = 0, green = 0, blue = 0;

            double r = 0;
            double g = 0;
            double b = 0;
            if (sat == 0)
            {
                b = bri;
                g = bri;
                r = bri;
            }
            else
            {
                // Example: hue 120, sat 1, bri 1 gives i 2, l 0, o 0 and q 0, so the colour is
                // (0, 255, 0).
                double h6 = hue % 360 / 60;

                // A negative hue keeps a negative remainder, so i falls into the default case and
                // the colour comes out black.
                int i = (int)Math.Floor(h6);
                double l = h6 - i;
                double o = bri * (1 - sat);
                double p = bri * (1 - sat * l);
                double q = bri * (1 - sat * (1 - l));
                // With hue 30, sat 1 and bri 1: h6 is 0.5, i is 0 and q is 0.5. This gives (255,
                // 128, 0), because Convert.ToByte rounds 127.5 to the even 128.
                switch (i)
                {
                    case 0:
                        r = bri;
                        g = q;
                        b = o;
                        break;
                    case 1:
                        r = p;
                        g = bri;
                        b = o;
                        break;
                    case 2:
                        r = o;
                        g = bri;
                        b = q;
                        break;
                    case 3:
                        r = o;
                        g = p;
                        b = bri;
                        break;
                    case 4:
                        r = q;
                        g = o;
                        b = bri;
                        break;
                    case 5:
                        r = bri;
                        g = o;
                        b = p;
                        break;
                    default:
                        break;
                }
            }

            red = Convert.ToByte(r * 255);
            green = Convert.ToByte(g * 255);
            blue = Convert.ToByte(b * 255);


            return Color.FromRgb(red, green, blue);
        }
        public static void RGB2HSB(int r, int g, int b, out double hue, out double sat, out double bri)
        {
            int min = Math.Min(r, Math.Min(g, b));
            int max = Math.Max(r, Math.Max(g, b));
            // bri is the largest channel, as HSB2RGB reads it, so (255, 0, 0) gives 1.
            bri = max / 255f;
            if (max == min)
                sat = 0;
            else {
                // sat is the range as a share of the largest channel, so (255, 0, 0) gives 1.
                sat = (float)(max - min) / (float)max;
            }
            if (max == min)
            {
                hue = 0;
                return;
            }

            // Each underscored value is how far its channel lies below the maximum, as a share of
            // the range.
            float d = max - min;
            float _r = (max - r) / d;
            float _g = (max - g) / d;
            float _b = (max - b) / d;


            hue = 0;
            // The checks are not exclusive, so the last matching branch wins. For example, (255,
            // 255, 0) takes the green branch, 60 * (2 + 0 - 1), which gives 60.
            if (r == max)
                hue = 60 * (6 + _b - _g);
            if (g == max)
                hue = 60 * (2 + _r - _b);
            if (b == max)
                hue = 60 * (4 + _g - _r);
            // This removes the 360 offset added by the red branch. For example, (255, 128, 0)
            // gives about 390.1, which becomes 30.1. Pure red gives exactly 360, which is kept,
            // and HSB2RGB reduces it to 0.
            if (hue > 360)
                hue = hue - 360;
        }
    }
}
