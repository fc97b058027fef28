/*
 * Describes which of a digit's seven segments are lit. The constructor reads one bit per segment
 * from a byte. The static table holds the pattern for each Numbers value, and
 * DigitalNumberBehaviour reads it to switch its segment objects.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Script.Interaction.InteractiveSystem.Displayers
{
    public class DigitalNumber
    {
        public static Dictionary<Numbers, DigitalNumber> DigitalNumbers = new Dictionary<Numbers, DigitalNumber>()
        {
            { Numbers.Zero, new(0b01110111) },
            { Numbers.One, new(0b00010100)},
            { Numbers.Two, new(0b01101110)},
            { Numbers.Three, new(0b00111110)},
            { Numbers.Four, new(0b00011101) },
            { Numbers.Five, new(0b00111011)},
            { Numbers.Six, new(0b01111011)},
            { Numbers.Seven, new(0b00010110)},
            { Numbers.Eight, new(0b01111111)},
            { Numbers.Nine, new(0b00111111)} 
        };
        
        
        internal readonly bool BottomLeft;
        internal readonly bool BottomRight;
        internal readonly bool TopLeft;
        internal readonly bool TopRight;
        internal readonly bool BottomMiddle;
        internal readonly bool MiddleMiddle;
        internal readonly bool TopMiddle;
        
        public DigitalNumber(byte flag)
        {
            // Bits 6 down to 0 map to BottomLeft, BottomMiddle, BottomRight, MiddleMiddle,
            // TopRight, TopMiddle and TopLeft; bit 7 is not read.
            BottomLeft = (flag & (1 << 6)) == 1 << 6;
            BottomMiddle = (flag & (1 << 5)) == 1 << 5;
            BottomRight = (flag & (1 << 4)) == 1 << 4;
            MiddleMiddle = (flag & (1 << 3)) == 1 << 3;
            TopRight = (flag & (1 << 2)) == 1 << 2;
            TopMiddle = (flag & (1 << 1)) == 1 << 1;
            TopLeft = (flag & (1 << 0)) == 1 << 0;
        }
        
        
        

    }
}
