/*
 * Holds the SPROG mode word as 16 bits and converts it to and from numbers. Named properties read
 * or write single bits, CalculateDecValue packs the bits into a signed 16-bit value, and
 * SetFromHexValue rebuilds them from a hex string. A new instance has only the 28-step bit, bit
 * 10, set. SprogDevice builds this class from its mode query, reads the speed-step bits for its
 * offsets, and sends CalculateDecValue when setting the mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace BrireNex.Sprog
{
    public class SprogMode
    {
        #region Attributs

        /// <summary>
        /// ARRAY_LENGTH
        /// </summary>
        const int ARRAY_LENGTH = 16;
        /// <summary>
        /// Bit i holds mode bit i; the array has 16 bits after construction and after any
        /// successful SetFromHexValue.
        /// </summary>
        private BitArray _bitArrayMode;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public SprogMode()
        {
            _bitArrayMode = new BitArray(ARRAY_LENGTH);
            _bitArrayMode.SetAll(false);
            // Valeur stockées par défaut
            _10_Sp28 = true;
        }

        /// <summary>
        /// Constructor à partir d'une valeur
        /// </summary>
        public SprogMode(string strHexValue)
            : this()
        {
            SetFromHexValue(strHexValue);
        }

        #region Méthodes

        bool GetParam(int index)
        {
            // Guards against a short array: reads give false here, and SetParam drops writes the
            // same way.
            if (_bitArrayMode.Length < ARRAY_LENGTH)
                return false;
            return _bitArrayMode.Get(index);
        }

        void SetParam(int index, bool status)
        {
            if (_bitArrayMode.Length < ARRAY_LENGTH)
                return;
            _bitArrayMode.Set(index, status);
        }

        public string CalculateHexValue()
        {
            // Lowercase hex without padding, so the default mode gives "400".
            return CalculateDecValue().ToString("x");
        }

        public int CalculateDecValue()
        {
            byte[] byteTempTable = new byte[2];
            _bitArrayMode.CopyTo(byteTempTable, 0);
            // Bits 0 to 7 fill the first byte and bits 8 to 15 the second; on little-endian
            // platforms bit 10 alone gives 1024, and bit 15 makes the value negative.
            return BitConverter.ToInt16(byteTempTable, 0);
        }

        public void SetFromHexValue(string strHexValue)
        {
            try
            {
                // "0400" parses to 1024, whose bytes set bit 10, and values from 8000 to FFFF
                // parse as negative Int16 values that keep bit 15. A string that cannot be parsed
                // is swallowed, and the previous bits stay.
                Byte[] res = BitConverter.GetBytes(Int16.Parse(strHexValue, System.Globalization.NumberStyles.HexNumber));
                _bitArrayMode = new BitArray(res);
            }
            catch
            {
            }
        }

        #endregion Methodes

        #region Propriétés

        /// <summary>
        /// Unlock -> Bit 0
        /// </summary>
        public bool _00_Unlock
        {
            get { return GetParam(0); }
            set { SetParam(0, value); }
        }

        /// <summary>
        /// Calc Error -> Bit 3
        /// </summary>
        public bool _03_CalcError
        {
            get { return GetParam(3); }
            set { SetParam(3, value); }
        }

        /// <summary>
        /// Rr Mode -> Bit 4
        /// </summary>
        public bool _04_RrMode
        {
            get { return GetParam(4); }
            set { SetParam(4, value); }
        }

        /// <summary>
        /// ZTC Mode (Zimo traqué correction)-> Bit 5
        /// </summary>
        public bool _05_ZtcMode
        {
            get { return GetParam(5); }
            set { SetParam(5, value); }
        }

        /// <summary>
        /// Blue Line -> Bit 6
        /// </summary>
        public bool _06_BlueLine
        {
            get { return GetParam(6); }
            set { SetParam(6, value); }
        }

        /// <summary>
        /// Direction -> Bit 8
        /// </summary>
        public bool _08_Direction
        {
            get { return GetParam(8); }
            set { SetParam(8, value); }
        }

        /// <summary>
        /// Speed 14 -> Bit 9
        /// </summary>
        public bool _09_Sp14
        {
            get { return GetParam(9); }
            set { SetParam(9, value); }
        }

        /// <summary>
        /// Speed 28 -> Bit 10
        /// </summary>
        public bool _10_Sp28
        {
            get { return GetParam(10); }
            set { SetParam(10, value); }
        }

        /// <summary>
        /// Speed 128 -> Bit 11
        /// </summary>
        public bool _11_Sp128
        {
            get { return GetParam(11); }
            set { SetParam(11, value); }
        }

        /// <summary>
        /// Long Address -> Bit 12
        /// </summary>
        public bool _12_LongAddress
        {
            get { return GetParam(12); }
            set { SetParam(12, value); }
        }

        #endregion Propriétés
    }
}
