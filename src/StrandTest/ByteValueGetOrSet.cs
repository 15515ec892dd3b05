/*
 * Helpers that read one bit of a byte, set or clear one bit, and fold a BitArray into an integer.
 * They share no state, and GetBit counts positions from 0 while SetBit counts from 1.
 */
using System;
using System.Collections;

namespace StrandTest
{
    public class ByteValueGetOrSet
    {
        public bool GetBit(byte v, int i)
        {
            // Shifts bit i down to position 0, so i=0 reads the lowest bit; for example v=6, i=1
            // gives 1.
            var bitValue = (v >> i) & 1;
            if (bitValue == 0)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// 设置byte一bit赋值
        /// </summary>
        /// <param name="data"></param>
        /// <param name="i">(1~8)</param>
        /// <param name="flag"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public byte SetBit(byte data, int i, bool flag)
        {
            if (i > 8 || i < 1)//可读性强
            {
                throw new ArgumentException();
            }

            // Builds the mask for 1-based position i: i=1 gives 1, i=2 gives 2<<0=2, i=8 gives
            // 2<<6=128.
            int value = i < 2 ? i : 2 << (i - 2);

            return flag ? (byte)(data | value) : (byte)(data & ~value);
        }

        /// <summary>
        /// bit转int
        /// </summary>
        /// <param name="bit"></param>
        /// <returns></returns>
        public int BitToIntOne(BitArray bit)
        {
            int result = 0;
            for (int i = bit.Count - 1; i >= 0; i--)
            {
                // Element i adds 2^i, so index 0 is the least significant bit; [true,false,true]
                // yields 5.
                result = bit[i] ? result + (1 << i) : result;
            }
            return result;
        }
    }

}
