/*
 * Static helpers: big-endian word and byte conversions, a two's-complement checksum, ASCII hex
 * encoding, packing coil values to bits and back, enum-to-text mapping, and small array,
 * dictionary and list utilities.
 */
using System;
using System.Collections.Generic;

namespace NorriZo
{
    /// <summary>
    /// Summary description for Helper.
    /// </summary>
    public class Helper
    {
        public static byte[] CvtUInt16ToByte2(UInt16 uNum)
        {
            // Big-endian: 0x1234 gives { 0x12, 0x34 }, and CvtByte2ToUInt16 reverses it.
            byte[] abRet = new byte[2] {0, (byte) (uNum & 0xFF)};
            abRet[0] = (byte) ((uNum >> 8) & 0xFF);
            return (abRet);
        }

        public static UInt16 CvtByte2ToUInt16(byte[] yNum)
        {
            return ((UInt16) (yNum[0]*256 + yNum[1]));
        }

        public static byte CalcLRC(byte[] yBuf)
        {
            int iSum = 0;

            for (int lp = 0; lp < yBuf.Length; lp++)
            {
                iSum += yBuf[lp];
            }
            // Two's complement of the byte sum, cut to a byte. Bytes 0x01, 0x02 sum to 3, giving
            // 0xFD, so the sum of all bytes plus this value is 0 modulo 256.
            return ((byte) (~iSum + 1));
        }

        /// <summary>
        /// High nibble first: 0x3A gives the ASCII bytes '3' and 'A'.
        /// </summary>
        public static byte[] ByteToAsciiHex(byte yByte)
        {
            byte[] Ret = new byte[2];
            byte yL = (byte) (yByte & 0xF);
            byte yH = (byte) ((byte) (yByte >> 4) & 0xF);
            Ret[0] = ToHex(yH);
            Ret[1] = ToHex(yL);
            return (Ret);
        }

        private static byte ToHex(byte yByte)
        {
            if (yByte >= 0 && yByte <= 9)
            {
                // Adding 48 maps 0..9 to the ASCII digits; adding 55 below maps 10..15 to
                // 'A'..'F'.
                return ((byte) (yByte + 48));
            }
            // return 'A' .. 'F'
            return ((byte) (yByte + 55));
        }

        public static byte AsciiHexToByte(string AscHex)
        {
            return (byte.Parse(AscHex, System.Globalization.NumberStyles.AllowHexSpecifier));
        }

        /// <summary>
        /// Coils are read least significant bit first within each byte. With 10 coils, coil 8 is
        /// bit 0 of the second byte. Asking for more coils than the bytes hold throws
        /// ArgumentException.
        /// </summary>
        public static UInt16[] ConvertCoils(byte[] yCoils, int nNumCoils)
        {
            UInt16[] Ret = null;
            if (nNumCoils <= (yCoils.Length * 8))
            {
                Ret = new UInt16[nNumCoils];
                int bitpos = 0;
                int bytepos = 0;
                for (int inp = 0; inp < nNumCoils; inp++)
                {
                    if (bitpos == 8)
                    {
                        bitpos = 0;
                        bytepos++;
                    }
                    byte bittest = 1;
                    bittest = (byte)(bittest << bitpos);
                    if ((yCoils[bytepos] & bittest) != 0)
                        Ret[inp] = 1;
                    else
                        Ret[inp] = 0;
                    bitpos++;
                }
            }
            else
                throw new ArgumentException(string.Format("Tried to read {0} coil(s) from a response containing {1}", nNumCoils, yCoils.Length * 8));
            return (Ret);
        }

        public static byte[] ConvertToCoils(UInt16[] vals)
        {
        	// Rounds up to whole bytes: 10 values need 2 bytes.
        	int nbytes = vals.Length/8;

        	if(vals.Length%8 != 0)
        		nbytes++;
        	
        	byte[] byteStream = new byte[nbytes];

        	for(int i=0; i<vals.Length; ++i)
        	{
        		// Same layout as ConvertCoils: value i goes to bit i%8 of byte i/8, so the two
        		// methods round-trip.
        		int bytepos = i/8;

        		int bitpos = i%8;

        		byte mask = (byte)(1<<bitpos);

        		if(vals[i]!=0)
        		{
        			byteStream[bytepos] = (byte)(byteStream[bytepos] | mask);
        		}
        		else
        		{
        			byteStream[bytepos] = (byte)(byteStream[bytepos] & ~mask);
        		}
        	}

        	return byteStream;
        }
        
		/// <summary>
		/// Returns an empty string for a value outside the enum.
		/// </summary>
		public static string GetSecurityLevelReadable(Common.eSecLevel eseclevel)
		{
			string str = "";
			switch(eseclevel)
			{
				case Common.eSecLevel.N:
					str = "No Privileges Needed";
					break;
				case Common.eSecLevel.O:
					str = "Operator";
					break;
				case Common.eSecLevel.T:
					str = "Technician";
					break;
				case Common.eSecLevel.oT:
					str = "OEM Tech";
					break;
				case Common.eSecLevel.E:
					str = "Engineer";
					break;
				case Common.eSecLevel.oE:
					str = "OEM Eng";
					break;
				case Common.eSecLevel.F:
					str = "Factory";
					break;
				case Common.eSecLevel.RO:
					str = "Read Only";
					break;
			}
			return str;
		}

		public static Common.eAgamaCurveSel SwitchSettingToCurveSel(int Setting)
		{
			// Only eSetToFixed selects the fixed curve; any other integer, including ones outside
			// the enum, selects the variable curve.
			if(Common.eSwitchSetting.eSetToFixed == (Common.eSwitchSetting)Setting)
				return Common.eAgamaCurveSel.eFixed;
			else // (eSetToVariable or notRequired)
				return Common.eAgamaCurveSel.eVariable;
		}

        public static T[] OneLevelDeepCopy<T>(T[] origA)
            where T : ICloneable
        {
            var newA = new T[origA.Length];
            for (int i = 0; i < origA.Length; ++i)
            {
                // Clones each element into a new array, so the elements are copies while anything
                // they reference is not.
                newA[i] = (T)(origA[i].Clone());
            }
            return newA;
        }

        /// <summary>
        /// Copies anything that is in From to To. If you just want to
        /// copy a dictionary, just pass it in twice or use the dictionary
        /// copy overload.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TVal"></typeparam>
        /// <param name="To"></param>
        /// <param name="From"></param>
        public static void UpdateDictionary<TKey, TVal>(Dictionary<TKey, TVal> To, Dictionary<TKey, TVal> From)
        {
            // Keys already in To are overwritten and keys missing from From are left alone.
            foreach (var k in From)
                To[k.Key] = From[k.Key];
        }

        public static void UpdateDictionary<TKey, TVal>(Dictionary<TKey, TVal> To, IEnumerable<KeyValuePair<TKey, TVal>> From)
        {
            foreach (var k in From)
                To[k.Key] = k.Value;
        }

        public static List<T> ListIntersection<T>(List<T> l1, List<T> l2)
        {
            // Both input lists are sorted in place, so callers see them reordered. Sorting l2
            // makes BinarySearch valid, and the result follows l1's sorted order and keeps l1's
            // duplicates.
            l1.Sort();
            l2.Sort();
            var l3 = new List<T>();
            foreach (var i in l1)
            {
                if (l2.BinarySearch(i) >= 0)
                    l3.Add(i);
            }
            return l3;
        }

        /// <summary>
        /// Returns items in l1 not in l2
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="l1"></param>
        /// <param name="l2"></param>
        /// <returns></returns>
        public static List<T> ListDifference<T>(List<T> l1, List<T> l2)
        {
            // Same in-place sorting as ListIntersection; the result keeps l1's sorted order and
            // duplicates of items missing from l2.
            l1.Sort();
            l2.Sort();
            var l3 = new List<T>();
            foreach (var i in l1)
            {
                if (l2.BinarySearch(i) < 0)
                    l3.Add(i);
            }
            return l3;
        }

        public static string FormatRptString(string sRpt)
        {
            // Uses local time, and the long date and time formats follow the current culture.
            DateTime dtn = System.DateTime.Now;
            return (string.Format("{0}, {1} : {2}",
                dtn.ToLongDateString(),
                dtn.ToLongTimeString(),
                sRpt));
        }
    }
}
