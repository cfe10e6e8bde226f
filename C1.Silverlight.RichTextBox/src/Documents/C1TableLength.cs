using System;
using System.Globalization;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A length of a table column: automatic, in pixels or in percent of the table width.
    /// </summary>
    public struct C1TableLength
    {
        private double _value;
        private C1TableUnitType _unitType;

        /// <summary>
        /// Initializes a new length in pixels.
        /// </summary>
        /// <param name="value">The length in pixels.</param>
        public C1TableLength(double value)
            : this(value, C1TableUnitType.Pixel)
        {
        }

        /// <summary>
        /// Initializes a new length in the given unit.
        /// </summary>
        /// <param name="value">The length.</param>
        /// <param name="unitType">The unit of the length.</param>
        public C1TableLength(double value, C1TableUnitType unitType)
        {
            _value = value;
            _unitType = unitType;
        }

        /// <summary>
        /// Gets the automatic length (the default value).
        /// </summary>
        public static C1TableLength Auto
        {
            get { return new C1TableLength(); }
        }

        /// <summary>
        /// Gets the length in its unit.
        /// </summary>
        public double Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets the unit of the length.
        /// </summary>
        public C1TableUnitType UnitType
        {
            get { return _unitType; }
        }

        /// <summary>
        /// Tests whether two lengths are equal.
        /// </summary>
        public static bool operator ==(C1TableLength length1, C1TableLength length2)
        {
            return length1._unitType == length2._unitType && length1._value == length2._value;
        }

        /// <summary>
        /// Tests whether two lengths differ.
        /// </summary>
        public static bool operator !=(C1TableLength length1, C1TableLength length2)
        {
            return !(length1 == length2);
        }

        /// <summary>
        /// Tests whether an object is an equal length.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is C1TableLength && this == (C1TableLength)obj;
        }

        /// <summary>
        /// Gets the hash code of the length.
        /// </summary>
        public override int GetHashCode()
        {
            return _value.GetHashCode() ^ (int)_unitType;
        }

        /// <summary>
        /// Gives the length as text ("Auto", "120px", "50%").
        /// </summary>
        public override string ToString()
        {
            switch (_unitType)
            {
                case C1TableUnitType.Pixel:
                    return _value.ToString(CultureInfo.InvariantCulture) + "px";
                case C1TableUnitType.Percent:
                    return _value.ToString(CultureInfo.InvariantCulture) + "%";
            }
            return "Auto";
        }
    }
}
