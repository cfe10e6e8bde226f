/*
 * Caches a computed value and recomputes it on read only when a caller-supplied generation number
 * differs from the one recorded at the last computation.
 */
using System;

namespace C1.Silverlight.RichTextBox
{
    internal class GenerationCache<T>
    {
        private T _value;
        private uint _generation;
        private Func<T> _calcValue;
        private Func<uint> _getGeneration;

        /// <summary>
        /// Both delegates run once here, so the first value is computed eagerly.
        /// </summary>
        public GenerationCache(Func<T> calcValue, Func<uint> getGeneration)
        {
            _getGeneration = getGeneration;
            _calcValue = calcValue;
            _generation = _getGeneration();
            _value = _calcValue();
        }

        public T Value
        {
            get
            {
                uint generation = _getGeneration();
                // Any difference, not just an increase, triggers recomputation.
                if (_generation != generation)
                {
                    _generation = generation;
                    _value = _calcValue();
                }
                return _value;
            }
        }
    }
}
