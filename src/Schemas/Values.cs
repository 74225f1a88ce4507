/*
 * Holds a property whose values may come in up to three types. It keeps one OneOrMany list per
 * type, with a flag for each that is true only when that list has items.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.Schemas
{
    public readonly struct Values<T1, T2, T3>
    {
        private readonly OneOrMany<T1> value1;
        private readonly OneOrMany<T2> value2;
        private readonly OneOrMany<T3> value3;

        /// <summary>
        /// Each single-type constructor fills one slot and leaves the other two at their defaults,
        /// with their flags false.
        /// </summary>
        public Values(OneOrMany<T1> value)
        {
            value1 = value;
            value2 = default;
            value3 = default;

            HasValue1 = value.Count > 0;
            HasValue2 = false;
            HasValue3 = false;
        }

        public Values(OneOrMany<T2> value)
        {
            value1 = default;
            value2 = value;
            value3 = default;

            HasValue1 = false;
            HasValue2 = value.Count > 0;
            HasValue3 = false;
        }

        public Values(OneOrMany<T3> value)
        {
            value1 = default;
            value2 = default;
            value3 = value;

            HasValue1 = false;
            HasValue2 = false;
            HasValue3 = value.Count > 0;
        }

        /// <summary>
        /// Each item goes into the first slot it matches, testing T3, then T2, then T1, and items
        /// that match none are dropped. With the date types SchemaSerializer uses, a boxed
        /// DateTimeOffset goes to Value3, a DateTime to Value2 and an int to Value1.
        /// </summary>
        public Values(params object[] items)
        {
            var itemsForT1 = new List<T1>();
            var itemsForT2 = new List<T2>();
            var itemsForT3 = new List<T3>();

            foreach (var item in items)
            {
                if (item is T3 castedItem3)
                {
                    itemsForT3.Add(castedItem3);
                }
                else if (item is T2 castedItem2)
                {
                    itemsForT2.Add(castedItem2);
                }
                else if (item is T1 castedItem1)
                {
                    itemsForT1.Add(castedItem1);
                }
            }

            value1 = new OneOrMany<T1>(itemsForT1);
            value2 = new OneOrMany<T2>(itemsForT2);
            value3 = new OneOrMany<T3>(itemsForT3);

            HasValue1 = Value1.Count > 0;
            HasValue2 = Value2.Count > 0;
            HasValue3 = Value3.Count > 0;
        }

        public OneOrMany<T1> Value1 => value1;

        public OneOrMany<T2> Value2 => value2;

        public OneOrMany<T3> Value3 => value3;

        public bool HasValue1 { get; }

        public bool HasValue2 { get; }

        public bool HasValue3 { get; }

        /// <summary>
        /// True when at least one slot has an item.
        /// </summary>
        public bool HasValue => HasValue1 || HasValue2 || HasValue3;

        /// <summary>
        /// Each conversion returns the first item of its slot, or the default of that type when the
        /// slot is empty.
        /// </summary>
        public static implicit operator T1(Values<T1, T2, T3> values)
        {
            return values.Value1.FirstOrDefault();
        }

        public static implicit operator T2(Values<T1, T2, T3> values)
        {
            return values.Value2.FirstOrDefault();
        }

        public static implicit operator T3(Values<T1, T2, T3> values)
        {
            return values.Value3.FirstOrDefault();
        }
    }
}
